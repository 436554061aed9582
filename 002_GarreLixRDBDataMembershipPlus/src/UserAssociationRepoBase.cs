/*
 * Declares the abstract repository for user associations, which are keyed by FromUserID, ToUserID
 * and TypeID, and adds the static helpers that turn query token lists into sort and filter state.
 * GetRepoQuery builds a SortToken chain from the order tokens, defaulting to the three key
 * columns. It joins the filter tokens with the set's own filter, parses the result with the lead
 * token's provider and initializes that provider. NextSorters and NextFilters parse a partial
 * token list and report which tokens may come next. The nested providers render property values of
 * a last-seen item as expression text, and GenSeqPredicates compiles that text into cached
 * predicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using System.Linq.Expressions;

using System.Reflection;


using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAssociationRepoBase : IJointSet
	{
		public abstract string NextJoin(string membname, string psetid);


		protected UserAssociationRepoBase()
		{
		}

		private MembershipPlusRepoBase _RDBContext;

		/// <summary>
		/// Plain get/set over _RDBContext with no checks, so null can be stored and read back.
		/// </summary>
		public MembershipPlusRepoBase RDBContext
		{
			get { return _RDBContext; }
			set { _RDBContext = value; }
		}

		/// <summary>
		/// All data access is abstract; the SortToken that GetRepoQuery returns is the kind of
		/// queryptr these query and paging methods take.
		/// </summary>
		public abstract bool RepoDoesExist(CallContext cntx);
		public abstract UserAssociationUpdateResult RepoAddOrUpdate(CallContext cntx, UserAssociation entity);

		/// <summary>
		/// Remove this entity
		/// </summary>
		public abstract void RepoRemove(CallContext cntx, UserAssociation entity);
		/// <summary>
		/// Method to load single entity from conventional parameters and data-members
		/// </summary>
		public abstract UserAssociation RepoLookupByKey(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);

		/// <summary>
		/// Method to load single entity from conventional parameters and data-members
		/// </summary>
		public abstract UserAssociation RepoLoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		public abstract List<UserAssociation> RepoLookupByNature(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);


		/// <summary>
		/// Load memo from entity
		/// </summary>
		public abstract Tuple<string, bool> RepoLoadEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID);

		/// <summary>
		/// Save memo to main Db
		/// </summary>
		public abstract void RepoUpdateEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, string data);


		/// <summary>
		/// These three loaders are what QueryProvider.GetEntityProperty calls to fill in a related
		/// entity that is not loaded yet.
		/// </summary>
		public abstract UserAssociationType LoadUpperUserAssociationTypeRef(CallContext cntx, UserAssociation entity);
		public abstract User LoadUpperUser_FromUserID(CallContext cntx, UserAssociation entity);
		public abstract User LoadUpperUser_ToUserID(CallContext cntx, UserAssociation entity);

		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

		public abstract IEnumerable<UserAssociation> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<UserAssociation> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

 		public abstract long RepoConstraintQueryCount(CallContext cntx, UserAssociationSetConstraints constraints, SortToken queryptr);

 		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, UserAssociationSetConstraints[] cnstSets, SortToken queryptr);
 
 		public abstract IEnumerable<UserAssociation> RepoConstraintQuery(CallContext cntx, UserAssociationSetConstraints constraints, SortToken queryptr, int? maxcount = null);
			
 		public abstract IEnumerable<UserAssociation> RepoConstraintQueryAll(CallContext cntx, UserAssociationSetConstraints constraints, SortToken queryptr, int? maxcount = null);

 		public abstract UserAssociationPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserAssociation prevlast, int? maxblocks = null);
 		public abstract IEnumerable<UserAssociation> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserAssociation prevlast);

		/// <summary>
		/// set must not be null, because SetFilter is read without a check; qexpr may be null.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, UserAssociationSet set)
		{
			if( qexpr == null )
			{
				// With no query expression, ordering falls back to the full key FromUserID,
				// ToUserID, TypeID.
				qexpr = new QueryExpresion {  OrderTks = new List<QToken>() };
				qexpr.OrderTks.Add(new QToken {TkName = "FromUserID"});
				qexpr.OrderTks.Add(new QToken {TkName = "ToUserID"});
				qexpr.OrderTks.Add(new QToken {TkName = "TypeID"});
			}
			SortToken sorter;
			// The return value (last token) is discarded; sorter receives the lead token, and its
			// Provider is the one that parses and holds the filter.
			BuildSorter(qexpr.OrderTks, out sorter);
			
			IExpressionNode current_node = new UserAssociationFilter();
			string filterExpr = "";
			if( qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0 )
			{
				// Tokens are joined with single spaces, e.g. "TypeID", "==", "2" becomes "TypeID
				// == 2".
				foreach( QToken tk in qexpr.FilterTks )
					filterExpr += (filterExpr == "" ? "" : " ") + tk.TkName;
			}
			if( !string.IsNullOrEmpty(set.SetFilter) )
			{
				// A user filter F and set filter S combine as "( F ) && ( S )", so the set filter
				// always narrows the user's one.
				if( string.IsNullOrEmpty(filterExpr) )
					filterExpr = set.SetFilter;
				else
					filterExpr = "( " + filterExpr + " ) && ( " + set.SetFilter + " )";
			}

			if( ! string.IsNullOrEmpty(filterExpr))
			{
				// ParseBlock returns the node where parsing stopped; only a fully closed
				// expression brings it back to current_node, so any other result means incomplete
				// or unbalanced input.
				IExpressionNode rest_node = sorter.Provider.ParseBlock(current_node, filterExpr);
				// The double cast needs the lead provider to be a
				// UserAssociationRepoBase.QueryProvider; otherwise the `as` yields null and
				// InitQuery throws a NullReferenceException.
				if( rest_node != current_node )
					throw new Exception("filter expression error");
			
				((sorter.Provider as QueryProvider) as UserAssociationRepoBase.QueryProvider).InitQuery(current_node);
			}
			return sorter;
		}


		/// <summary>
		/// Optional sort options
		/// </summary>
		/// <returns>list of available sort options</returns>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			// Every call builds fresh token objects. dummy is the returned list; tails collects
			// the key-column tokens that later become the ThenBys of the three relation tokens.
			List<SortToken> dummy = new List<SortToken>();
			List<SortToken> tails = new List<SortToken>();

			SortToken node;

			// Each key column gets two tokens, ids 0/1, 2/3 and 4/5. Both go into tails, but only
			// the odd-id one is returned as a top-level option; the string array names the other
			// two key columns.
			node = new SortToken(new QueryFromFromUserID(new string[] {"ToUserID", "TypeID"}), new FromUserIDSort(false, false, false), 0);
			tails.Add(node);
			node = new SortToken(new QueryFromFromUserID(new string[] {"ToUserID", "TypeID"}), new FromUserIDSort(false, false, false), 1);
			dummy.Add(node);
			tails.Add(node);
			node = new SortToken(new QueryFromToUserID(new string[] {"FromUserID", "TypeID"}), new ToUserIDSort(false, false, false), 2);
			tails.Add(node);
			node = new SortToken(new QueryFromToUserID(new string[] {"FromUserID", "TypeID"}), new ToUserIDSort(false, false, false), 3);
			dummy.Add(node);
			tails.Add(node);
			node = new SortToken(new QueryFromTypeID(new string[] {"FromUserID", "ToUserID"}), new TypeIDSort(false, false, false), 4);
			tails.Add(node);
			node = new SortToken(new QueryFromTypeID(new string[] {"FromUserID", "ToUserID"}), new TypeIDSort(false, false, false), 5);
			dummy.Add(node);
			tails.Add(node);
			// Non-key columns are offered only at the top level and carry all three key columns as
			// their follow-up keys.
			node = new SortToken(new QueryFromCreateDate(new string[] {"FromUserID", "ToUserID", "TypeID"}), new CreateDateSort(false, false, false), 6);
			dummy.Add(node);
			node = new SortToken(new QueryFromAssocCount(new string[] {"FromUserID", "ToUserID", "TypeID"}), new AssocCountSort(true, true, false), 7);
			dummy.Add(node);
			node = new SortToken(new QueryFromInteractCount(new string[] {"FromUserID", "ToUserID", "TypeID"}), new InteractCountSort(true, true, false), 8);
			dummy.Add(node);
			node = new SortToken(new QueryFromLastAssoc(new string[] {"FromUserID", "ToUserID", "TypeID"}), new LastAssocSort(true, true, false), 9);
			dummy.Add(node);
			node = new SortToken(new QueryFromLastInteract(new string[] {"FromUserID", "ToUserID", "TypeID"}), new LastInteractSort(true, true, false), 10);
			dummy.Add(node);
			node = new SortToken(new QueryFromVotes(new string[] {"FromUserID", "ToUserID", "TypeID"}), new VotesSort(true, true, false), 11);
			dummy.Add(node);

			// The relation tokens get a copy of all six key-column tokens, so after a relation the
			// next name must be a key column.
			dummy.Add(new SortToken(new QueryFromUserAssociationTypeRef(tails.ToArray()), new UserAssociationTypeRefSort(false, false, false), 12));
			dummy.Add(new SortToken(new QueryFromUser_FromUserID(tails.ToArray()), new User_FromUserIDSort(false, false, false), 13));
			dummy.Add(new SortToken(new QueryFromUser_ToUserID(tails.ToArray()), new User_ToUserIDSort(false, false, false), 14));

			return dummy;
		}

		/// <summary>
		/// Removes every "," token in place, so the caller's list is changed. The loop runs the
		/// original count n times and advances i only past kept tokens, so adjacent commas all go:
		/// ["FromUserID", ",", ",", "ToUserID"] becomes ["FromUserID", "ToUserID"].
		/// </summary>
		private static void trimOrderExpr(List<QToken> l)
		{
			for( int n = l.Count, i = 0, j=0; j < n; j++ )
			{
				if( l[i].TkName.Trim() == "," )
					l.RemoveAt(i);
				else i++;
			}
		}

		
		/// <summary>
		/// Returns the last token of the chain and puts the first token in lead; the direction flag
		/// is dropped.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool dummy;
			return _buildSorter(sorters, out dummy, out lead);
		}

		/// <summary>
		/// Walks the tokens left to right. Trace ["FromUserID", "asc", "ToUserID"]: lead and cur_tk
		/// become the FromUserID option; "asc" sets its CurrDir; "ToUserID" is found among its
		/// ThenBys and returned. An empty list returns null with lead null.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			lead = null;
			SortToken cur_tk = null;

			trimOrderExpr(sorters);
			IsDir = false;
			
			for( int i = 0; i < sorters.Count; i++ )
			{
				if( i == 0 )
				{
					List<SortToken> l = GetSortOptions();
					// SingleOrDefault would throw if two top-level options shared a name; no match
					// is reported as a sort syntax error.
					cur_tk = l.Where(t => t.Name == sorters[i].TkName).SingleOrDefault();
					if( cur_tk == null )
						throw new Exception("sort syntax error");
					lead = cur_tk;
				}
				else if( sorters[i].TkName.ToLower() == "asc" ||
					sorters[i].TkName.ToLower() == "desc" )
				{
					// "asc" in any casing picks Directions[0]; "desc" picks Directions[1].
					cur_tk.CurrDir = (sorters[i].TkName.ToLower() == "asc") ?
						cur_tk.Directions[0] : cur_tk.Directions[1];
					// IsDir records whether the last token was a direction; NextSorters uses it to
					// decide between offering names and offering asc/desc.
					IsDir = true;
				}
				else
				{
					// After the first token, each name must be one of the ThenBys of the previous
					// token. A name that is unknown at that point is rejected as a syntax error;
					// when several ThenBys share the name, the first one is taken.
					cur_tk = cur_tk.ThenBys.Where(t => t.Name == sorters[i].TkName).FirstOrDefault();
					if( cur_tk == null )
						throw new Exception("sort syntax error");
					IsDir = false;
				}
			}
			// Only the final token of the chain is flagged as selected.
			if( cur_tk != null )
				cur_tk.IsNodeSelected = true;
			return cur_tk;
			
		}

		#pragma warning disable 162

		/// <summary>
		/// Works out the next order tokens for a partial list. With nothing parsed, right after a
		/// direction, or after an entity-access token, it offers names. Otherwise the last name
		/// still needs a direction, so only asc/desc are offered.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken tk, lead;
			bool isDir;

			tk = _buildSorter(sorters, out isDir, out lead);
			bool IsEntityAccess = false;

			IEnumerable<SortToken> l;
			if( tk == null )
				l = GetSortOptions();
			else
			{
				l = tk.ThenBys;
				// IsEntityAccess stays false when nothing was parsed, so the top-level list is not
				// filtered.
				IsEntityAccess = tk.IsEntityAccess;
			}
			TokenOptions ret = new TokenOptions();
			ret.Hint = "";
			ret.CanBeClosed = false;
			ret.Options = new List<QToken>();
			if( tk == null || isDir || tk.IsEntityAccess )
			{
				foreach( SortToken score in l )
				{
					// After an entity-access token, current-table nodes are left out; where they
					// are shown they are labelled "this".
					if( IsEntityAccess && (score.Node is CurrTableSortBase) )
						continue;
					QToken tmp = new QToken {TkName = score.Name,
						DisplayAs = (score.Node is CurrTableSortBase) ? "this" : score.DisplayLabel};
					tmp.IsEntityAccess = score.IsEntityAccess;
					ret.Options.Add(tmp);
				}
				// As soon as at least one name has been parsed, the expression may be closed and
				// its code is taken from the lead token.
				if( lead != null )
				{
					ret.CurrentExpr = lead.SortExprCode;
					ret.CanBeClosed = true;
				}
			}
			else
			{
				// Direction choices are marked external and use localized labels.
				ret.Options.Add(new QToken { TkName = "asc", DisplayAs = StringResources.Ascending, IsExternal = true });
				ret.Options.Add(new QToken { TkName = "desc", DisplayAs = StringResources.Descending, IsExternal = true });
			}
			return ret;
		}

		#pragma warning restore 162

		/// <summary>
		/// Unlike GetRepoQuery there is no default here: qexpr, OrderTks and FilterTks must be
		/// non-null, and OrderTks must yield a lead token, or sorter.Provider throws.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken sorter, lead;
			lead = null;

			BuildSorter(qexpr.OrderTks, out sorter);

			IExpressionNode current_node = new UserAssociationFilter();
			string filterExpr = "";
			
			QToken curr_node = null;
			// curr_node ends on the last filter token, or stays null when there are none.
			foreach( QToken tk in qexpr.FilterTks )
			{
				filterExpr += (filterExpr == "" ? "" : " ") + tk.TkName;
				curr_node = tk;
			}
			// last_node is the node the parser stopped in, which decides what may follow.
			IExpressionNode last_node = sorter.Provider.ParseBlock(current_node, filterExpr);

			List<TextToken> tks;
			string dlabel;

			// MatchOps checks tkstr, without leading whitespace, against what last_node accepts
			// and returns the candidate tokens plus a hint label; a null node or no match is a
			// syntax error.
			if( last_node == null || !last_node.MatchOps(0, tkstr.TrimStart(),
				out tks, out dlabel) )
			{
				throw new Exception("syntax error");
			}

			TokenOptions ret = new TokenOptions();

			ret.Hint = dlabel;
			// The filter can be closed only when parsing returned to the root and the root
			// FilterExpr reports itself completed.
			ret.CanBeClosed = (last_node == current_node && last_node is FilterExpr && (last_node as FilterExpr).IsCompleted);
			
			// Only then is the provider initialized, with true as second argument, and its
			// generated code returned as CurrentExpr.
			if( ret.CanBeClosed && qexpr.FilterTks.Count > 0 )
			{
				QueryProvider provider = (sorter.Provider as QueryProvider) as UserAssociationRepoBase.QueryProvider;
				provider.InitQuery(last_node, true);
				ret.CurrentExpr = provider.FilterExprCode;
			}
			ret.Options = new List<QToken>();
			foreach( TextToken tk in tks )
			{
				QToken mtk = new QToken { TkType = tk.TokenType.ToString(),
					TkName = tk.Token_, DisplayAs = tk.Token_ };
				ret.Options.Add(mtk);
			}
			// With no candidate tokens, QuoteVal is true only when the hint equals
			// StringResources.StrValHint.
			if( ret.Options.Count == 0 )
				ret.QuoteVal = (dlabel == StringResources.StrValHint);
			else if( last_node is FilterExpr && curr_node != null &&
				curr_node.TkName != "(" )
			{
				// Otherwise, unless the last token was "(", the parents are searched upward; if
				// any enclosing FilterExpr is a group, ")" is offered once.
				for( IExpressionNode p = last_node; p != null; p = p.Parent_ )
				{
					if( p is FilterExpr && (p as FilterExpr).IsGroup )
					{
						ret.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(),
							TkName = ")", DisplayAs = ")" });
						break;
					}
				}
			}
			return ret;
		}


		/// <summary>
		/// Both set type ids are fixed to "UserAssociationSetDS" for every provider derived from
		/// this base.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID
			{
				get
				{
					return "UserAssociationSetDS";
				}
			}

			public override string ParentSetTypeID
			{
				get
				{
					return "UserAssociationSetDS";
				}
			}
		}
		
		/// <summary>
		/// Provider for current-table nodes. CreateParser returns null, a lookup by name yields ""
		/// with suc and expr true, and a lookup by node hands off to Node.CurrThenBy's provider,
		/// adding one to steps per hop.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{
			public override string SetTypeID
			{
				get
				{
					return "UserAssociationSetDS";
				}
			}

			public override string ParentSetTypeID
			{
				get
				{
					return "UserAssociationSetDS";
				}
			}

			public override IExpressionNode CreateParser()
			{
				return null;
			}

			private SortToken [] _keys = null;
			public CurrentTableQueryProvider(SortToken [] keys)
			{
				_keys = keys;
			}
		
			public override QueryGenerator CreateCopy()
			{
				// The copy shares the same _keys array reference.
				return new UserAssociationRepoBase.CurrentTableQueryProvider(_keys) { p = this.p };
			}


			public override string GetEntityProperty(CallContext cntx, object item,
				string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps++;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item,
				SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				steps++;
				// Node.CurrThenBy must be set, or this throws a NullReferenceException.
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, 
					Node.CurrThenBy, ref steps, ref term, out expr, out suc);
			}

			public override string GetEntityProperty(CallContext cntx, object item,
				SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				steps++;
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, 
					Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
			}
		}
		
		public abstract partial class QueryProvider : QueryProviderBase
		{
			public abstract IEnumerable<UserAssociation> GenQuery(CallContext cntx, UserAssociation lastItem, out bool suc);

			protected string [] _keys = null;
			protected SortToken [] _skeys = null;

			protected ParameterExpression curr_lambda_para = null;
			protected IExpressionNode LocalFilterExpr = null;

			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;
			
			/// <summary>
			/// Holds a filter both as an expression tree and as a compiled delegate, the same pair
			/// GenSeqPredicates produces as pred and pred0.
			/// </summary>
			protected Expression<Func<UserAssociation, bool>> _currFilter = null;
			protected Func<UserAssociation, bool> _currFilter0 = null;

			public string FilterExprCode = "";

			public QueryProvider()
			{
			}

			public IEnumerable<UserAssociation> Source { get; set; }
			public bool IsMainList
			{
				get
				{
					// Always true for this provider.
					return true;
				}
			}

			public override IExpressionNode CreateParser()
			{
				return new UserAssociationFilter();
			}

			/// <summary>
			/// Builds the predicate that selects items following lastItem in sort order. A null
			/// lastItem returns null with suc true and both predicates null. A filter that fails to
			/// build or parse returns null with suc false.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserAssociation lastItem, string[] Keys, ParameterExpression p_lambda,
				out Expression<Func<UserAssociation, bool>> pred, out Func<UserAssociation, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null; pred0 = null;
				
				IExpressionNode filter_expr = null;
				
				if( lastItem != null )
				{
					string filter = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if( !suc )
						return null;

					// Cache key of key values plus filter text: FromUserID "a", ToUserID "b",
					// TypeID 3 and filter F give "a_b_3_(F)".
					string code = lastItem.FromUserID + "_" + lastItem.ToUserID + "_" + lastItem.TypeID + "_(" + filter + ")";
					ArrayList l;
					// The lock covers the whole if/else. A cached entry is reused only if it was
					// built with this same ParameterExpression instance; otherwise it is rebuilt,
					// because a compiled lambda is bound to its parameter.
					lock (SeqFilters)
					if( !SeqFilters.TryGetValue(code, out l) || (l[2] as ParameterExpression) != p_lambda )
					{
						// GenExpr
						IExpressionNode el = CreateParser();
						IExpressionNode er = ParseBlock(el, filter);
						// Parsing must end back at the root node el; anything else means the
						// filter text did not parse completely.
						if( er != null && el == er )
						{
							// lastItem is embedded as a constant, so the predicate compares each
							// row against that item's values.
							ConstantExpression c = Expression.Constant(lastItem);
							string expr;
							Expression ret_exp = er.Output(p_lambda, c, false, out expr);
							pred = Expression.Lambda<Func<UserAssociation, bool>>(ret_exp, p_lambda);
							pred0 = pred.Compile();
							
							if( l == null )
							{
								// Before a new key is added the table is cleared, so after a miss
								// here it holds only this entry, laid out as [pred, pred0,
								// p_lambda, parsed node].
								SeqFilters.Clear();
								SeqFilters.Add(code, new ArrayList {pred, pred0, p_lambda, el});
							}
							else
							{
								l[0] = pred;
								l[1] = pred0;
								l[2] = p_lambda;
								l[3] = el;
							}
							filter_expr = el;
						}
						else
							suc = false;
					}
					else
					{
						pred = l[0] as Expression<Func<UserAssociation, bool>>;
						pred0 = l[1] as Func<UserAssociation, bool>;
						filter_expr = l[3] as IExpressionNode;
					}
					return filter_expr;
				}
				return null;
			}
			
			/// <summary>
			/// Renders property Name of the item reached via Path. Key columns and non-null counts,
			/// memo and votes give a reference such as "lastItem.TypeID" (expr true). Dates give a
			/// literal "yyyy-MM-dd HH:mm:ss.fff Utc" (expr false), and null values give "null"
			/// (expr false). An unknown name sets suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item,
				string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				UserAssociation m = GetItem(item, false);
				
				switch(Name)
				{
				case "FromUserID":
					term = true;
					return "lastItem." + Path + "FromUserID";
				case "ToUserID":
					term = true;
					return "lastItem." + Path + "ToUserID";
				case "TypeID":
					term = true;
					return "lastItem." + Path + "TypeID";
				case "CreateDate":
					expr = false;
					term = true;
					return m.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", 
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "AssocCount":
					term = true;
					if( m.AssocCount == null )
					{
						expr = false;
						return "null";
					}
					return "lastItem." + Path + "AssocCount";		// AssocCount;
				case "AssocMemo":
					term = true;
					if( m.AssocMemo == null )
					{
						expr = false;
						return "null";
					}
					return "lastItem." + Path + "AssocMemo";		// AssocMemo;
				case "InteractCount":
					term = true;
					if( m.InteractCount == null )
					{
						expr = false;
						return "null";
					}
					return "lastItem." + Path + "InteractCount";		// InteractCount;
				case "LastAssoc":
					expr = false;
					term = true;
					if( m.LastAssoc == null )
					{
						expr = false;
						return "null";
					}
					return m.LastAssoc.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "LastInteract":
					expr = false;
					term = true;
					if( m.LastInteract == null )
					{
						expr = false;
						return "null";
					}
					return m.LastInteract.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "Votes":
					term = true;
					if( m.Votes == null )
					{
						expr = false;
						return "null";
					}
					return "lastItem." + Path + "Votes";		// Votes;
				}
				suc = false;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item,
				SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				// Same lookup, with the "lastItem." prefix on references.
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}

			public override string GetEntityProperty(CallContext cntx, object item,
				SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// When the previous token is entity access, only the last Path segment is read
				// from item; otherwise the full Path is walked.
				UserAssociation m = GetItem(item, (Node.PrevBy != null && Node.PrevBy.IsEntityAccess));
				switch( Node.Name )
				{
				case "FromUserID":
					term = true;
					// With Prefix false the bare path is returned, so a caller higher up can add
					// "lastItem." once.
					if( Prefix )
						return "lastItem." + Path + "FromUserID";
					else
						return Path + "FromUserID";
				case "ToUserID":
					term = true;
					if( Prefix )
						return "lastItem." + Path + "ToUserID";
					else
						return Path + "ToUserID";
				case "TypeID":
					term = true;
					if( Prefix )
						return "lastItem." + Path + "TypeID";
					else
						return Path + "TypeID";
				case "CreateDate":
					expr = false;
					term = true;
					return m.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", 
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "AssocCount":
					term = true;
					if( m.AssocCount == null )
					{
						expr = false;
						return "null";
					}
					if( Prefix )
						return "lastItem." + Path + "AssocCount";		// AssocCount;
					else
						return Path + "AssocCount";		// AssocCount;
				case "AssocMemo":
					term = true;
					if( m.AssocMemo == null )
					{
						expr = false;
						return "null";
					}
					if( Prefix )
						return "lastItem." + Path + "AssocMemo";		// AssocMemo;
					else
						return Path + "AssocMemo";		// AssocMemo;
				case "InteractCount":
					term = true;
					if( m.InteractCount == null )
					{
						expr = false;
						return "null";
					}
					if( Prefix )
						return "lastItem." + Path + "InteractCount";		// InteractCount;
					else
						return Path + "InteractCount";		// InteractCount;
				case "LastAssoc":
					expr = false;
					term = true;
					if( m.LastAssoc == null )
					{
						expr = false;
						return "null";
					}
					return m.LastAssoc.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "LastInteract":
					expr = false;
					term = true;
					if( m.LastInteract == null )
					{
						expr = false;
						return "null";
					}
					return m.LastInteract.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",
						System.Globalization.CultureInfo.InvariantCulture) + " Utc";
				case "Votes":
					term = true;
					if( m.Votes == null )
					{
						expr = false;
						return "null";
					}
					if( Prefix )
						return "lastItem." + Path + "Votes";		// Votes;
					else
						return Path + "Votes";		// Votes;
				// Relation step: needs a following token, points that token's provider at Path +
				// "UserAssociationTypeRef.", loads the related entity through a new repository if
				// cntx is given and it is missing, and then asks the child for its column.
				case "UserAssociationTypeRef":
					if( Node.CurrThenBy == null )
					{
						suc = false;
						return null;
					}

					steps++;
					string ret, p0 = Node.CurrThenBy.Provider.Path;
					Node.CurrThenBy.Provider.Path = Path + "UserAssociationTypeRef" + ".";
					UserAssociation entity = m as UserAssociation;
					if( cntx != null && entity.UserAssociationTypeRef == null )
					{						
						var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssociationRepo();
						entity.UserAssociationTypeRef = repo.LoadUpperUserAssociationTypeRef(cntx, entity);
					}
					if( Prefix )
					{
						// The child is asked without prefix, and "lastItem." is added here only if
						// it returned a reference. With Path "" the result is
						// "lastItem.UserAssociationTypeRef.<column>".
						string expr2 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy,
							false, ref steps, ref term, out expr, out suc);
						
						if( expr )
							ret = "lastItem." + expr2;
						else ret = expr2;
					}
					else
					{
						ret = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy, false,
							ref steps, ref term, out expr, out suc);
					}
					if( !suc )
						return null;
					return ret;
				// Same relation pattern for the user on the FromUserID side, loaded through
				// LoadUpperUser_FromUserID.
				case "User_FromUserID":
					if( Node.CurrThenBy == null )
					{
						suc = false;
						return null;
					}

					steps++;
					p0 = Node.CurrThenBy.Provider.Path;
					Node.CurrThenBy.Provider.Path = Path + "User_FromUserID" + ".";
					entity = m as UserAssociation;
					if( cntx != null && entity.User_FromUserID == null )
					{						
						var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssociationRepo();
						entity.User_FromUserID = repo.LoadUpperUser_FromUserID(cntx, entity);
					}
					if( Prefix )
					{
						string expr2 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy,
							false, ref steps, ref term, out expr, out suc);
						
						if( expr )
							ret = "lastItem." + expr2;
						else ret = expr2;
					}
					else
					{
						ret = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy, false,
							ref steps, ref term, out expr, out suc);
					}
					if( !suc )
						return null;
					return ret;
				// Same relation pattern for the user on the ToUserID side, loaded through
				// LoadUpperUser_ToUserID.
				case "User_ToUserID":
					if( Node.CurrThenBy == null )
					{
						suc = false;
						return null;
					}

					steps++;
					p0 = Node.CurrThenBy.Provider.Path;
					Node.CurrThenBy.Provider.Path = Path + "User_ToUserID" + ".";
					entity = m as UserAssociation;
					if( cntx != null && entity.User_ToUserID == null )
					{						
						var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssociationRepo();
						entity.User_ToUserID = repo.LoadUpperUser_ToUserID(cntx, entity);
					}
					if( Prefix )
					{
						string expr2 = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy,
							false, ref steps, ref term, out expr, out suc);
						
						if( expr )
							ret = "lastItem." + expr2;
						else ret = expr2;
					}
					else
					{
						ret = Node.CurrThenBy.Provider.GetEntityProperty(cntx, m, Node.CurrThenBy, false,
							ref steps, ref term, out expr, out suc);
					}

					if( !suc )
						return null;
					return ret;
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// An empty Path returns item as is. "A.B." splits into ["A", "B"]; with last true only
			/// property "B" of item is read, otherwise A then B is followed. A missing property
			/// makes GetValue throw, and a non-UserAssociation result becomes null.
			/// </summary>
			protected UserAssociation GetItem(object item, bool last)
			{
				if( Path.Trim() == "" )
					return item as UserAssociation;
				else
				{
					string [] parts = Path.TrimEnd('.').Split('.');
					object p = item;
					if( last )
					{
						PropertyInfo pi = p.GetType().GetProperty(parts[parts.Length - 1]);
						p = pi.GetValue(p, null);
					}
					else
					{
						for( int i = 0; i < (parts.Length); i++ )
						{
							PropertyInfo pi = p.GetType().GetProperty(parts[i]);
							p = pi.GetValue(p, null);
						}
					}
					return p as UserAssociation;
				}
			}
			
			/// <summary>
			/// Initializes with false as second argument, while NextFilters passes true.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}
		}
	}
}
