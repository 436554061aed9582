/*
 * Builds ordered, filtered queries over UserGroupType records, either as LINQ over an in-memory or
 * IQueryable source or as SQL ORDER BY and WHERE text. _buildSorter turns order tokens into a
 * chain of SortToken options, starting from the roots that GetSortOptions creates. GetRepoQuery
 * then parses the filter tokens, ANDs them with the set's own filter and passes the parsed node to
 * the chain head's QueryProvider through InitQuery. Compiled predicates are cached in static
 * dictionaries shared by every provider and guarded by locks, and InitGlobalFilter empties that
 * cache whenever the global filter changes. GenQuery and RepoSqlQuery combine the primary order,
 * extra key columns, a predicate built from the previous last item, the current filter and, for
 * SQL, the context filter.
 */
#pragma warning disable 1591,0114,0108
#pragma warning disable 649,219,414

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;


namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Storage operations are abstract and come from a derived class. The static helpers and nested
	/// providers below only shape queries: they build sort chains, LINQ expressions and SQL
	/// fragments for the UserGroupType set.
	/// </summary>
	public abstract class UserGroupTypeRepoBase: IJointSet
	{
		private MembershipPlusRepoBase _rdbContext;
		
		#region Public Properties/methods
		public abstract string NextJoin(string membname, string psetid);
		
		public MembershipPlusRepoBase RDBContext
		{
			get => _rdbContext;
			set => _rdbContext = value;
		}
		
		public abstract bool RepoDoesExist(CallContext cntx);
		public abstract UserGroupTypeUpdateResult RepoAddOrUpdate(CallContext cntx, UserGroupType entity);
		public abstract void RepoRemove(CallContext cntx, UserGroupType entity);
		public abstract UserGroupType RepoLookupByKey(CallContext cntx, int _ID);
		
		public abstract UserGroupType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
		public abstract List<UserGroupType> RepoLookupByNature(CallContext cntx, int _ID);
		public abstract IEnumerable<UserGroup> RepoQueryLowerUserGroups(CallContext cntx, UserGroupType entity, SortToken queryptr);
		public abstract IEnumerable<UserGroup> RepoQueryAllLowerUserGroups(CallContext cntx, UserGroupType entity, SortToken queryptr);
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		public abstract IEnumerable<UserGroupType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		public abstract IEnumerable<UserGroupType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		public abstract UserGroupTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, UserGroupType prevlast, int? maxblocks = null);
		public abstract IEnumerable<UserGroupType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, UserGroupType prevlast);
		
		/// <summary>
		/// Returns the head SortToken of the sort chain, with its Provider already initialised with
		/// the combined filter, so callers run the query through sorter.Provider. A null qexpr, or
		/// order tokens that yield no chain, falls back to the ascending ID option.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, UserGroupTypeSet set)
		{
			SortToken sorter;
			if (qexpr == null)
			{
				// GetSortOptions(false) holds exactly one option named ID, so SingleOrDefault
				// finds it here.
				var options = GetSortOptions(false);
				sorter = options.Where(d => d.Name == "ID").SingleOrDefault();
			}
			else
				BuildSorter(qexpr.OrderTks, out sorter);
			// An empty OrderTks list leaves lead null, so this second fallback is still needed
			// when qexpr is not null.
			if (sorter == null)
				sorter = GetSortOptions(false).Where(d => d.Name == "ID").SingleOrDefault();
			// The parser must return this same object as its root. Any other result means the text
			// did not parse as one complete expression.
			IExpressionNode filter = new UserGroupTypeFilter();
			string filterStr = "";
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				// Tokens are rejoined with single spaces. For example, "KindName", "==" and "'a'"
				// become "KindName == 'a'".
				foreach (var tk in qexpr.FilterTks)
					filterStr += (filterStr == "" ? "" : " ") + tk.TkName;
			}
			// The set's own filter is ANDed with the user's tokens, and each side is parenthesised
			// so an || inside either cannot bind across. For example, "a || b" and "c" give "( a
			// || b ) && ( c )".
			if (!string.IsNullOrEmpty(set.SetFilter))
			{
				if (string.IsNullOrEmpty(filterStr))
					filterStr = set.SetFilter;
				else
					filterStr = "( " + filterStr + " ) && ( " + set.SetFilter + " )";
			}
			// With no filter text, InitQuery is not called, so the provider's current filter stays
			// as it was constructed.
			if (filterStr != "")
			{
				// ParseBlock fills the supplied filter node. Comparing by reference checks that
				// the whole string was consumed into that node.
				var expr = sorter.Provider.ParseBlock(filter, filterStr);
				if (expr != filter)
					throw new Exception("filter expression error");
				(sorter.Provider as QueryProvider).InitQuery(filter);
			}
			return sorter;
		}
		
		/// <summary>
		/// Creates new tokens on every call, so callers can change CurrDir or selection flags on
		/// the result without affecting any other call. The ID token created first goes only into
		/// keys; the second ID token goes into both lists. KindName and KindLabel get the key list
		/// { "ID" }, which their GenQuery and RepoSqlQuery use to append ID as a secondary order,
		/// so rows with an equal primary value still come back in a definite order.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			List<SortToken> list = new List<SortToken>();
			List<SortToken> keys = new List<SortToken>();
			SortToken tk = new SortToken(new QueryFromID(new string[] { }), new IDSort(false, false, false), 0);
			keys.Add(tk);
			tk = new SortToken(new QueryFromID(new string[] { }), new IDSort(false, false, false), 1);
			list.Add(tk);
			keys.Add(tk);
			tk = new SortToken(new QueryFromKindName(new string[] { "ID" }), new KindNameSort(false, false, false), 2);
			list.Add(tk);
			// The first constructor flag is stored as IsNullable, so KindLabel is the only root
			// column marked nullable.
			tk = new SortToken(new QueryFromKindLabel(new string[] { "ID" }), new KindLabelSort(true, false, false), 3);
			list.Add(tk);
			// BackTracking adds a CurrentTable option whose provider is built over the two ID key
			// tokens collected above.
			if (BackTracking)
				list.Add(new SortToken(new CurrentTableQueryProvider(keys.ToArray()), new CurrTableSort(), 4));
			return list;
		}
		
		/// <summary>
		/// Removes comma tokens from the list in place, so the caller's OrderTks changes too. pos
		/// only advances past kept tokens, and the loop runs once per original entry, so every
		/// entry is examined exactly once. For example, ["KindName", ",", "ID"] becomes
		/// ["KindName", "ID"].
		/// </summary>
		private static void trimOrderExpr(List<QToken> l)
		{
			int count = l.Count;
			int pos = 0;
			for (int i = 0; i < count; i++)
			{
				if (l[pos].TkName.Trim() == ",")
					l.RemoveAt(pos);
				else
					pos++;
			}
		}
		
		/// <summary>
		/// Returns the deepest token of the chain and outputs its first token as lead. The flag
		/// saying whether the last token was a direction is dropped.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool isDir;
			return _buildSorter(sorters, out isDir, out lead);
		}
		
		/// <summary>
		/// The first token must name a root option. Each later token is either asc or desc, which
		/// sets the direction of the current token, or the name of one of the current token's
		/// ThenBys, which then becomes current. For example, ["KindName", "desc", "ID"] gives lead
		/// KindName with CurrDir set to Directions[1], returns the ID ThenBy, and sets IsDir to
		/// false. An empty list returns null with lead null, and an unknown name throws "sort
		/// syntax error".
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			lead = null;
			SortToken tk = null;
			trimOrderExpr(sorters);
			IsDir = false;
			for (int i = 0; i < sorters.Count; i++)
			{
				if (i == 0)
				{
					var options = GetSortOptions(false);
					// SingleOrDefault would also throw if two options shared a name. The root
					// option names are unique.
					tk = options.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if (tk == null)
						throw new Exception("sort syntax error");
					lead = tk;
				}
				else
				{
					// Matching is case-insensitive, so "ASC" and "Desc" are accepted.
					// Directions[0] stands for ascending and Directions[1] for descending.
					if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
					{
						tk.CurrDir = sorters[i].TkName.ToLower() == "asc" ? tk.Directions[0] : tk.Directions[1];
						IsDir = true;
					}
					else
					{
						// tk is still the previous token at this point, so the name is looked up
						// among the ThenBys of the chain built so far.
						tk = tk.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
						if (tk == null)
							throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
			}
			// Only the final token of the chain is marked as selected.
			if (tk != null)
				tk.IsNodeSelected = true;
			return tk;
		}
		
		/// <summary>
		/// Suggests what may follow the order tokens typed so far. When nothing has been typed,
		/// when the last token was a direction, or when the current token is entity access, the
		/// result lists the next sortable names. Otherwise it offers asc and desc. For example,
		/// ["KindName", "asc"] sets isDir, so the options are KindName's ThenBys.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken lead;
			bool isDir;
			var tk = _buildSorter(sorters, out isDir, out lead);
			bool isEntityAccess = false;
			IEnumerable<SortToken> options;
			if (tk == null)
				options = GetSortOptions(false);
			else
			{
				options = tk.ThenBys;
				isEntityAccess = tk.IsEntityAccess;
			}
			TokenOptions result = new TokenOptions();
			result.Hint = "";
			result.CanBeClosed = false;
			result.Options = new List<QToken>();
			if (tk == null || isDir || tk.IsEntityAccess)
			{
				foreach (var option in options)
				{
					// After an entity-access token, CurrentTable entries are left out of the list.
					if (isEntityAccess && option.Node is CurrTableSortBase)
						continue;
					var qtk = new QToken();
					qtk.TkName = option.Name;
					// The CurrentTable option is shown to the user as "this".
					qtk.DisplayAs = option.Node is CurrTableSortBase ? "this" : option.DisplayLabel;
					qtk.IsEntityAccess = option.IsEntityAccess;
					result.Options.Add(qtk);
				}
				// The expression can be closed only once at least one sort name has parsed.
				// CurrentExpr then carries the lead's SortExprCode.
				if (lead != null)
				{
					result.CurrentExpr = lead.SortExprCode;
					result.CanBeClosed = true;
				}
			}
			else
			{
				var qtk = new QToken();
				qtk.TkName = "asc";
				qtk.DisplayAs = Resources.StringResources.Ascending;
				qtk.IsExternal = true;
				result.Options.Add(qtk);
				qtk = new QToken();
				qtk.TkName = "desc";
				qtk.DisplayAs = Resources.StringResources.Descending;
				qtk.IsExternal = true;
				result.Options.Add(qtk);
			}
			return result;
		}
		
		/// <summary>
		/// Rebuilds the filter text from the tokens, parses it, and asks the parsed node which
		/// tokens may follow tkstr. The parser comes from sorter.Provider, so OrderTks must name at
		/// least one sort option.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken sorter;
			BuildSorter(qexpr.OrderTks, out sorter);
			UserGroupTypeFilter filter = new UserGroupTypeFilter();
			string filterStr = "";
			QToken lastTk = null;
			foreach (var tk in qexpr.FilterTks)
			{
				filterStr += (filterStr == "" ? "" : " ") + tk.TkName;
				lastTk = tk;
			}
			List<TextToken> matches;
			string hint;
			var expr = sorter.Provider.ParseBlock(filter, filterStr);
			// A parse that fails, or text that matches nothing, throws "syntax error". Leading
			// whitespace in tkstr is ignored.
			if (expr == null || !expr.MatchOps(0, tkstr.TrimStart(), out matches, out hint))
				throw new Exception("syntax error");
			TokenOptions result = new TokenOptions();
			result.Hint = hint;
			// The filter can be closed only when the root is the supplied filter node and that
			// FilterExpr reports itself complete.
			result.CanBeClosed = expr == filter && expr is FilterExpr && (expr as FilterExpr).IsCompleted;
			// InitQuery is run with refresh set so the cached predicate is rebuilt and
			// FilterExprCode reflects the current text.
			if (result.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
				var provider = sorter.Provider as QueryProvider;
				provider.InitQuery(expr, true);
				result.CurrentExpr = provider.FilterExprCode;
			}
			result.Options = new List<QToken>();
			foreach (var match in matches)
				result.Options.Add(new QToken { TkType = match.TokenType.ToString(), TkName = match.Token_, DisplayAs = match.Token_ });
			// When no tokens match, QuoteVal is set if the hint is the string-value hint, meaning
			// a quoted literal is expected next.
			if (result.Options.Count == 0)
				result.QuoteVal = hint == Resources.StringResources.StrValHint;
			else if (expr is FilterExpr && lastTk != null && lastTk.TkName != "(")
			{
				for (var node = expr; node != null; node = node.Parent_)
				{
					if (node is FilterExpr && (node as FilterExpr).IsGroup)
					{
						result.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
						break;
					}
				}
			}
			return result;
		}
		
		#endregion Public Properties/methods
		
		#region QueryProvider
		/// <summary>
		/// Both set IDs return the same string, so this set is its own parent set.
		/// </summary>
		public abstract class QueryProviderBase: QueryGenerator
		{
			
			public override string SetTypeID
			{
				get
				{
					return "UserGroupTypeSetDS";
				}
			}
			public override string ParentSetTypeID
			{
				get
				{
					return "UserGroupTypeSetDS";
				}
			}
		}
		
		
		/// <summary>
		/// Each sort option has its own provider holding the source, the key names and the current
		/// filter. The static Predicates and SeqFilters caches are shared by every instance, which
		/// is why each access to them is locked.
		/// </summary>
		public abstract class QueryProvider: QueryProviderBase
		{
			/// <summary>
			/// Names of ThenBys appended after the primary order, set by the constructor. _skeys is
			/// used only to derive these names when _keys is null.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			private IEnumerable<UserGroupType> _source;
			protected ParameterExpression curr_lambda_para = null;
			/// <summary>
			/// Stands in as the dictionary key when the filter is null, because a Dictionary cannot
			/// hold a null key.
			/// </summary>
			private static IExpressionNode _nullExprKey = new UserGroupTypeFilter();
			/// <summary>
			/// Maps a parsed filter node to an ArrayList holding the lambda expression,
			/// FilterExprCode and the compiled delegate, in that order.
			/// </summary>
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
			/// <summary>
			/// Keyed by lastItem.ID + "_(" + sequence filter text + ")". Each value holds the
			/// expression, the delegate, the parameter and the parsed node. Adding a new entry
			/// clears the others, so at most one entry is kept.
			/// </summary>
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
			protected IExpressionNode LocalFilterExpr = null;
			public IExpressionNode CurrFilterExpr = null;
			/// <summary>
			/// Global filter set by InitGlobalFilter and shared by all instances. InitQuery ANDs it
			/// onto each local filter.
			/// </summary>
			protected static Expression<Func<UserGroupType, bool>> BuildinFilter = null;
			protected static Func<UserGroupType, bool> BuildinFilter0 = null;
			
			public IExpressionNode BuildinFilterExpr = null;
			/// <summary>
			/// Combined filter for this instance, as an expression for IQueryable sources and
			/// compiled for in-memory ones. Both are set by InitQuery.
			/// </summary>
			protected Expression<Func<UserGroupType, bool>> _currFilter = null;
			protected Func<UserGroupType, bool> _currFilter0 = null;
			public string FilterExprCode = "";
			
			public QueryProvider() {}

			public IEnumerable<UserGroupType> Source
			{
				get => _source;
				set => _source = value;
			}

			public bool IsMainList
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Returns the source ordered and filtered for the rows after lastItem. When suc is
			/// false the result is null.
			/// </summary>
			public abstract IEnumerable<UserGroupType> GenQuery(CallContext cntx, UserGroupType lastItem, out bool suc);
			
			public override IExpressionNode CreateParser()
			{
				return new UserGroupTypeFilter();
			}
			
			/// <summary>
			/// Builds the predicate that selects rows after lastItem, using filter text from
			/// GetSeqFilterExpression parsed over parameter d, with lastItem embedded as a
			/// constant. It returns null and null predicates when lastItem is null. A cache hit
			/// requires both the same key and the same ParameterExpression instance, because
			/// callers AND this body with _currFilter's body under d, and a body built on another
			/// parameter would not bind.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, UserGroupType lastItem, string[] Keys, ParameterExpression d, out Expression<Func<UserGroupType, bool>> pred, out Func<UserGroupType, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				if (lastItem != null)
				{
					var filter0 = this.GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if (!suc)
						return null;
					// For example, lastItem.ID 7 with filter text X gives the key "7_(X)".
					var SeqFilterKey = lastItem.ID + "_(" + filter0 + ")";
					ArrayList SeqFilter = null;
					lock (SeqFilters)
					if (!SeqFilters.TryGetValue(SeqFilterKey, out SeqFilter) || SeqFilter[2] as ParameterExpression != d)
					{
						var lexpr = this.CreateParser();
						var expr = this.ParseBlock(lexpr, filter0);
						// Parsing must return the root parser node itself. Otherwise suc is set to
						// false and null is returned.
						if (expr != null && lexpr == expr)
						{
								var _lastItem = Expression.Constant(lastItem);
								string exprCode;
								var body = expr.Output(d, _lastItem, false, out exprCode);
    							pred = Expression.Lambda<Func<UserGroupType, bool>>(body, d);
							pred0 = pred.Compile();
							if (SeqFilter == null)
							{
								SeqFilter = new ArrayList();
								SeqFilter.Add(pred);
								SeqFilter.Add(pred0);
								SeqFilter.Add(d);
								SeqFilter.Add(lexpr);
								// Clearing before adding keeps the cache to a single entry.
								SeqFilters.Clear();
								SeqFilters.Add(SeqFilterKey, SeqFilter);
							}
							else
							{
								// Reached when the key exists but the cached parameter differs, so
								// the entry is overwritten in place.
								SeqFilter[0] = pred;
								SeqFilter[1] = pred0;
								SeqFilter[2] = d;
								SeqFilter[3] = lexpr;
							}
							return lexpr;
						}
						else
						{
							suc = false;
							return null;
						}
					}
					else
					{
						// On a cache hit, the stored expression and delegate are returned without
						// parsing again.
						pred = SeqFilter[0] as Expression<Func<UserGroupType, bool>>;
						pred0 = SeqFilter[1] as Func<UserGroupType, bool>;
							return SeqFilter[3] as IExpressionNode;
					}
				}
				else
					return null;
			}
			
			/// <summary>
			/// Returns accessor text such as "lastItem." + Path + "KindName" for the three known
			/// columns, with term set. For example, an empty Path gives "lastItem.ID". If KindLabel
			/// on the resolved item is null, it returns the literal "null" and sets expr to false.
			/// Any other name sets suc to false and returns "".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				UserGroupType _item = GetItem(item, false);
				switch (Name)
				{
					case "ID":
						term = true;
						return "lastItem." + Path + "ID";
					case "KindName":
						term = true;
						return "lastItem." + Path + "KindName";
					case "KindLabel":
						term = true;
						if (_item.KindLabel == null)
						{
							expr = false;
							return "null";
						}
						else
							return "lastItem." + Path + "KindLabel";
				}
				suc = false;
				return "";
			}
			
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}
			
			/// <summary>
			/// Prefix false drops the "lastItem." part. For example, Path "A." gives "A.ID" instead
			/// of "lastItem.A.ID".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// When the previous token is entity access, only the last segment of Path is
				// resolved.
				UserGroupType _item = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				switch (Node.Name)
				{
					case "ID":
						term = true;
						if (Prefix)
							return "lastItem." + Path + "ID";
						else
							return Path + "ID";
					case "KindName":
						term = true;
						if (Prefix)
							return "lastItem." + Path + "KindName";
						else
							return Path + "KindName";
					case "KindLabel":
						term = true;
						if (_item.KindLabel == null)
						{
							expr = false;
							return "null";
						}
						else
						{
							if (Prefix)
								return "lastItem." + Path + "KindLabel";
							else
								return Path + "KindLabel";
						}
				}
				suc = false;
				return "";
			}
			
			/// <summary>
			/// Resolves the object reached from item through Path by reflection. An empty Path
			/// returns item itself. For Path "A.B.", last false reads item.A.B, while last true
			/// reads only property B on item. The result is null if it is not a UserGroupType.
			/// </summary>
			protected UserGroupType GetItem(object item, bool last)
			{
				if (Path.Trim() == "")
					return item as UserGroupType;
				else
				{
					var plist = Path.TrimEnd('.').Split('.');
					object result = item;
					if (last)
					{
						var prop = result.GetType().GetProperty(plist[plist.Length - 1]);
						result = prop.GetValue(result, null);
					}
					else
					{
						for (int i = 0; i < plist.Length; i++)
						{
							var prop = result.GetType().GetProperty(plist[i]);
							result = prop.GetValue(result, null);
						}
					}
					return result as UserGroupType;
				}
			}
			
			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}
			
			/// <summary>
			/// Sets the local and current filter node and loads the matching cached predicate, or
			/// builds and caches it. refresh forces a rebuild and replaces the existing entry. When
			/// a global filter exists, it applies only to recorded rows: the result is (!IsRecorded
			/// || global) &amp;&amp; local.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				LocalFilterExpr = pexpr;
				ArrayList filters = null;
				var key = pexpr != null ? pexpr : _nullExprKey;
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(key, out filters))
				{
					filters = new ArrayList();
					Expression<Func<UserGroupType, bool>> _Expr = null;
					if (pexpr != null)
					{
						// Reuses the global filter's parameter so the global and local bodies can
						// sit in one lambda. A new parameter "d" is used when there is no global
						// filter.
						var d0 = BuildinFilter == null ? Expression.Parameter(typeof(UserGroupType), "d") : BuildinFilter.Parameters[0];
						var pb = pexpr.Output(d0, out FilterExprCode);
						_Expr = Expression.Lambda<Func<UserGroupType, bool>>(pb, d0);
					}
					else
						_Expr = null;
					if (BuildinFilter == null)
					{
						// With no global filter, the current filter is just the local one, and it
						// is null when pexpr is null.
						_currFilter = _Expr;
						_currFilter0 = _currFilter == null ? null : _currFilter.Compile();
					}
					else if (_Expr != null)
					{
						var d0 = BuildinFilter.Parameters[0];
						// For example, global KindName == "x" and local ID > 3 give d =>
						// (!d.IsRecorded || d.KindName == "x") && d.ID > 3.
						var _IsRecordedNot = Expression.Not(Expression.PropertyOrField(d0, "IsRecorded"));
						var bf = Expression.OrElse(_IsRecordedNot, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<UserGroupType, bool>>(Expression.AndAlso(bf, _Expr.Body), d0);
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						var d0 = BuildinFilter.Parameters[0];
						var _IsRecordedNot = Expression.Not(Expression.PropertyOrField(d0, "IsRecorded"));
						var bf = Expression.OrElse(_IsRecordedNot, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<UserGroupType, bool>>(bf, d0);
						_currFilter0 = _currFilter.Compile();
					}
					filters.Add(_currFilter);
					filters.Add(FilterExprCode);
					filters.Add(_currFilter0);
					// The entry is added when absent, and replaced when refresh finds one already
					// present.
					if (!refresh || !Predicates.ContainsKey(key))
						Predicates.Add(key, filters);
					else
						Predicates[key] = filters;
				}
				else
				{
					// On a cache hit, FilterExprCode is restored from the cache because Output is
					// not run again.
					_currFilter = filters[0] as Expression<Func<UserGroupType, bool>>;
					FilterExprCode = filters[1] as string;
					_currFilter0 = filters[2] as Func<UserGroupType, bool>;
				}
				CurrFilterExpr = pexpr;
			}
			
			/// <summary>
			/// A null pexpr removes the global filter. Otherwise the new node is ANDed onto any
			/// existing global filter, so calling with A and then B leaves A &amp;&amp; B. Both
			/// paths empty Predicates, because cached predicates include the old global filter. The
			/// returned code text covers only the newly added part.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				if (pexpr == null)
				{
					BuildinFilter = null;
					BuildinFilter0 = null;
					if (Predicates != null)
						lock (Predicates) Predicates.Clear();
					return "";
				}
				else
				{
					if (Predicates != null)
						lock (Predicates) Predicates.Clear();
					string filterExprCode;
					if (BuildinFilter == null)
					{
						var d0 = Expression.Parameter(typeof(UserGroupType), "d");
						var pb = pexpr.Output(d0, true, out filterExprCode);
						BuildinFilter = Expression.Lambda<Func<UserGroupType, bool>>(pb, d0);
						BuildinFilter0 = BuildinFilter.Compile();
					}
					else
					{
						var d0 = BuildinFilter.Parameters[0];
						var pb = pexpr.Output(d0, true, out filterExprCode);
						var bode = Expression.AndAlso(BuildinFilter.Body, pb);
						BuildinFilter = Expression.Lambda<Func<UserGroupType, bool>>(bode, d0);
						BuildinFilter0 = BuildinFilter.Compile();
					}
					return filterExprCode;
				}
			}
			
			public void RemoveFilter(IExpressionNode key)
			{
				lock (Predicates) Predicates.Remove(key);
			}
			
			/// <summary>
			/// SQL counterpart of GenQuery. It writes ORDER BY from the sorter, appends key columns
			/// not already on the sort path, and builds WHERE from the sequence filter, the current
			/// filter and the context filter, each parenthesised and joined with And.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, UserGroupTypeRepoBase repo, IRepoSpecs rspecs, UserGroupType lastItem, out bool suc, out SetRefTree joins)
			{
				// _keys is derived once from the names in _skeys.
				if (_keys == null && _skeys != null)
				{
					var klist = new List<string>();
					foreach (var key in _skeys)
					{
						klist.Add(key.Name);
					}
					_keys = klist.ToArray();
				}
				suc = true;
				var result = new SqlQueryExpr();
				joins = new SetRefTree();
				Sorter.ToSql(cntx, rspecs, result, joins);
				if (_keys != null && _keys.Length > 0)
				{
					// For a KindName sorter with _keys { "ID" }, ID is appended with the sorter's
					// direction unless it is already on ForwardPath, giving ORDER BY KindName DESC
					// followed by ID DESC.
					var r = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var p = Sorter.ForwardPath;
					foreach (var st in r)
					{
						// Entity-access entries, and entries following one, are not written as key
						// columns.
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (var t in p)
						{
							if (t.Name == st.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							st.CurrDir = Sorter.CurrDir;
							st.ToSql(cntx, rspecs, result, joins);
						}
					}
				}
				Expression<Func<UserGroupType, bool>> _seqFilter = null;
				Func<UserGroupType, bool> pred0 = null;
				// The parameter is taken from _currFilter when present, so the sequence predicate
				// is built on the same parameter that SeqFilters checks on a cache hit.
				ParameterExpression d;
				if (_currFilter != null)
					d = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroupType), "d");
					d = curr_lambda_para;
				}
				var seFilterExpr = GenSeqPredicates(cntx, lastItem, _keys, d, out _seqFilter, out pred0, out suc);
				if (!suc)
					return null;
				string filterCode;
				// With sequence filter S, current filter C and context filter X, the result is "(
				// S ) And ( C ) And ( X )". With no C it is "( S ) And ( X )".
				if (seFilterExpr != null)
				{
    				seFilterExpr.ToSql(cntx, rspecs, result, joins, lastItem, false, out filterCode);
					if (CurrFilterExpr != null)
					{
						var result1 = new SqlQueryExpr();
    					CurrFilterExpr.ToSql(cntx, rspecs, result1, joins, lastItem, false, out filterCode);
						result.FilterExpr.Insert(0, "( ");
						result.FilterExpr.Append(" ) And ( " + result1.FilterExpr + " )");
					}
    				if (cntx.ContextFilterExpr("UserGroupType") != null && cntx.ContextFilterExpr("UserGroupType") is IExpressionNode)
    				{
							var cfexpr = cntx.ContextFilterExpr("UserGroupType") as IExpressionNode;
							var result1 = new SqlQueryExpr();
    						cfexpr.ToSql(cntx, rspecs, result1, joins, lastItem, false, out filterCode);
							if (CurrFilterExpr != null)
								result.FilterExpr.Append(" And ( " + result1.FilterExpr + " )");
							else
							{
								result.FilterExpr.Insert(0, "( ");
								result.FilterExpr.Append(" ) And ( " + result1.FilterExpr + " )");
							}
    				}
				}
				else if (CurrFilterExpr != null)
				{
    				// No sequence filter: the current filter is written first, and the context
    				// filter is ANDed on when present.
    				CurrFilterExpr.ToSql(cntx, rspecs, result, joins, lastItem, false, out filterCode);
    				if (cntx.ContextFilterExpr("UserGroupType") != null && cntx.ContextFilterExpr("UserGroupType") is IExpressionNode)
    				{
						var cfexpr = cntx.ContextFilterExpr("UserGroupType") as IExpressionNode;
						var result1 = new SqlQueryExpr();
    					cfexpr.ToSql(cntx, rspecs, result1, joins, lastItem, false, out filterCode);
						result.FilterExpr.Insert(0, "( ");
						result.FilterExpr.Append(" ) And ( " + result1.FilterExpr + " )");
    				}
				}
				else if (cntx.ContextFilterExpr("UserGroupType") != null && cntx.ContextFilterExpr("UserGroupType") is IExpressionNode)
				{
						var cfexpr = cntx.ContextFilterExpr("UserGroupType") as IExpressionNode;
						cfexpr.ToSql(cntx, rspecs, result, joins, lastItem, false, out filterCode);
				}
				return result;
			}
		}
		
		
		/// <summary>
		/// Provider for the CurrentTable option. It has no parser of its own and forwards property
		/// lookups to the provider of the node's CurrThenBy, adding one to steps for each hop.
		/// </summary>
		public class CurrentTableQueryProvider: QueryGenerator
		{
			
			public override string SetTypeID
			{
				get
				{
					return "UserGroupTypeSetDS";
				}
			}
			
			public override string ParentSetTypeID
			{
				get
				{
					return "UserGroupTypeSetDS";
				}
			}
			
			public override IExpressionNode CreateParser()
			{
				return null;
			}
			
			private SortToken[] _keys = null;
			public CurrentTableQueryProvider(SortToken[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				// The copy shares the key array and the parameter p with the original.
				return new CurrentTableQueryProvider(_keys) { p = this.p};
			}
			
			/// <summary>
			/// A lookup by name only counts a step and returns empty text with success.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps++;
				return "";
			}
			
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
		/// Provider whose primary order is ID. GetSortOptions gives it an empty key list, so its
		/// GenQuery appends no key columns.
		/// </summary>
		public class QueryFromID: QueryProvider
		{
			
			public QueryFromID(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromID(_keys) {p = this.p, _keys = this._keys};
			}
			
			/// <summary>
			/// Orders by ID in the sorter's direction, follows the chosen ThenBy chain, appends
			/// missing key columns, then applies the sequence and current filters.
			/// </summary>
			public override IEnumerable<UserGroupType> GenQuery(CallContext cntx, UserGroupType lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserGroupType> result;
				// The cast keeps Queryable.OrderBy in use, so the ordering stays an expression the
				// source's provider can translate rather than running in memory.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderBy(d => d.ID);
					else
						result = Source.OrderBy(d => d.ID);
				}
				else
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderByDescending(d => d.ID);
					else
						result = Source.OrderByDescending(d => d.ID);
				}
				// UpdateQuery appends the next chosen column and recurses down its own CurrThenBy.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<UserGroupType>(ref result, out suc);
					if (!suc)
						return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					var r = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var p = Sorter.ForwardPath;
					foreach (var st in r)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (var t in p)
						{
							if (t.Name == st.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							st.CurrDir = Sorter.CurrDir;
							SortNode _next1 = null;
							// Passing Sorter.Ascending makes the key column follow the primary
							// direction. Because result is already ordered, Append takes its
							// ThenBy branch.
							st.Node.Append<UserGroupType>(ref result, Sorter.Ascending, out _next1, out suc);
							if (!suc)
								return null;
						}
					}
				}
				Expression<Func<UserGroupType, bool>> _seqFilter = null;
				Func<UserGroupType, bool> pred0 = null;
				Func<UserGroupType, bool> pred1 = null;
				ParameterExpression d;
				if (_currFilter != null)
					d = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroupType), "d");
					d = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, d, out _seqFilter, out pred0, out suc);
				if (!suc)
					return null;
				// When both predicates exist, their bodies are ANDed over the shared d. When only
				// the current filter exists, it is used alone. When only the sequence predicate
				// exists, it is used as is.
				if (_currFilter != null)
				{
					if (_seqFilter != null)
					{
						_seqFilter = Expression.Lambda<Func<UserGroupType, bool>>(Expression.AndAlso(_seqFilter.Body, _currFilter.Body), d);
						// pred1 is used only for in-memory sources. pred0 stays the single
						// predicate when one side is missing.
						pred1 = d0 => pred0(d0) && _currFilter0(d0);
					}
					else
					{
						_seqFilter = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// IQueryable results receive the expression tree. Other sources receive the
				// compiled delegate.
				if (_seqFilter != null)
				{
					if (result is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)result).Where(_seqFilter);
					else
						result = result.Where(pred1 != null ? pred1 : pred0);
				}
				return result;
			}
		}
		
		
		/// <summary>
		/// Same steps as QueryFromID, but the primary key is KindName. With the key list { "ID" }
		/// from GetSortOptions, ID is appended as a secondary order unless it is already on
		/// ForwardPath.
		/// </summary>
		public class QueryFromKindName: QueryProvider
		{
			
			public QueryFromKindName(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromKindName(_keys) {p = this.p, _keys = this._keys};
			}
			
			public override IEnumerable<UserGroupType> GenQuery(CallContext cntx, UserGroupType lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserGroupType> result;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderBy(d => d.KindName);
					else
						result = Source.OrderBy(d => d.KindName);
				}
				else
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderByDescending(d => d.KindName);
					else
						result = Source.OrderByDescending(d => d.KindName);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<UserGroupType>(ref result, out suc);
					if (!suc)
						return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					var r = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var p = Sorter.ForwardPath;
					foreach (var st in r)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (var t in p)
						{
							if (t.Name == st.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							st.CurrDir = Sorter.CurrDir;
							SortNode _next1 = null;
							st.Node.Append<UserGroupType>(ref result, Sorter.Ascending, out _next1, out suc);
							if (!suc)
								return null;
						}
					}
				}
				Expression<Func<UserGroupType, bool>> _seqFilter = null;
				Func<UserGroupType, bool> pred0 = null;
				Func<UserGroupType, bool> pred1 = null;
				ParameterExpression d;
				if (_currFilter != null)
					d = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroupType), "d");
					d = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, d, out _seqFilter, out pred0, out suc);
				if (!suc)
					return null;
				if (_currFilter != null)
				{
					if (_seqFilter != null)
					{
						_seqFilter = Expression.Lambda<Func<UserGroupType, bool>>(Expression.AndAlso(_seqFilter.Body, _currFilter.Body), d);
						pred1 = d0 => pred0(d0) && _currFilter0(d0);
					}
					else
					{
						_seqFilter = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (_seqFilter != null)
				{
					if (result is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)result).Where(_seqFilter);
					else
						result = result.Where(pred1 != null ? pred1 : pred0);
				}
				return result;
			}
		}
		
		
		/// <summary>
		/// Same steps as QueryFromKindName, but the primary key is KindLabel. In memory,
		/// Enumerable.OrderBy uses the default string comparer, which puts null labels before any
		/// text when ascending.
		/// </summary>
		public class QueryFromKindLabel: QueryProvider
		{
			
			public QueryFromKindLabel(string[] keys)
			{
				_keys = keys;
			}
			
			public override QueryGenerator CreateCopy()
			{
				return new QueryFromKindLabel(_keys) {p = this.p, _keys = this._keys};
			}
			
			public override IEnumerable<UserGroupType> GenQuery(CallContext cntx, UserGroupType lastItem, out bool suc)
			{
				suc = true;
				IEnumerable<UserGroupType> result;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderBy(d => d.KindLabel);
					else
						result = Source.OrderBy(d => d.KindLabel);
				}
				else
				{
					if (Source is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)Source).OrderByDescending(d => d.KindLabel);
					else
						result = Source.OrderByDescending(d => d.KindLabel);
				}
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery<UserGroupType>(ref result, out suc);
					if (!suc)
						return null;
				}
				if (_keys != null && _keys.Length > 0)
				{
					var r = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var p = Sorter.ForwardPath;
					foreach (var st in r)
					{
						if (st.IsEntityAccess || (st.PrevBy != null && st.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (var t in p)
						{
							if (t.Name == st.Name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							st.CurrDir = Sorter.CurrDir;
							SortNode _next1 = null;
							st.Node.Append<UserGroupType>(ref result, Sorter.Ascending, out _next1, out suc);
							if (!suc)
								return null;
						}
					}
				}
				Expression<Func<UserGroupType, bool>> _seqFilter = null;
				Func<UserGroupType, bool> pred0 = null;
				Func<UserGroupType, bool> pred1 = null;
				ParameterExpression d;
				if (_currFilter != null)
					d = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(UserGroupType), "d");
					d = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, d, out _seqFilter, out pred0, out suc);
				if (!suc)
					return null;
				if (_currFilter != null)
				{
					if (_seqFilter != null)
					{
						_seqFilter = Expression.Lambda<Func<UserGroupType, bool>>(Expression.AndAlso(_seqFilter.Body, _currFilter.Body), d);
						pred1 = d0 => pred0(d0) && _currFilter0(d0);
					}
					else
					{
						_seqFilter = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (_seqFilter != null)
				{
					if (result is IQueryable<UserGroupType>)
						result = ((IQueryable<UserGroupType>)result).Where(_seqFilter);
					else
						result = result.Where(pred1 != null ? pred1 : pred0);
				}
				return result;
			}
		}
		
		#endregion QueryProvider

		#region Options
		/// <summary>
		/// Sort node for the ID column. It builds a key-selector lambda and applies it as OrderBy
		/// or ThenBy, or writes the matching ORDER BY text.
		/// </summary>
		public class IDSort: SortNode
		{
			public IDSort()
			{}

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
			/// Next is always null and its setter ignores the value, so this node continues its
			/// chain through CurrThenBy instead.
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
			/// Appends this column's ordering, then recurses into the CurrThenBy of the returned
			/// node, which is this node itself.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode _next1 = null;
				Append<T>(ref Enum, out _next1, out Suc);
				if (_next1.CurrThenBy != null && Suc)
					_next1.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// The direction comes from Asc when given and from the node's own Ascending otherwise.
			/// Provider.p is reused when set so all keys share one parameter, and
			/// Provider.Accessor, when set, is the expression the ID property is read from.
			/// IOrderedQueryable is checked before IQueryable because every ordered queryable is
			/// also a queryable, and only an already ordered sequence may take ThenBy.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Expression<Func<T, int>> body;
				ParameterExpression d;
				if (Provider.p == null)
					d = Expression.Parameter(typeof(T), "d");
				else
					d = Provider.p;
				if (Provider.Accessor == null)
				{
					body = Expression.Lambda(Expression.PropertyOrField(d, "ID"), d) as Expression<Func<T, int>>;
				}
				else
				{
					body = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), d) as Expression<Func<T, int>>;
				}
				// The compiled key is used only by the in-memory branches.
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			/// <summary>
			/// Uses the supplied parameter and the access expression cac, and stores p on the
			/// provider so later nodes build on the same parameter.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Provider.p = p;
				var body = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, int>>;
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			/// <summary>
			/// Appends the column and direction to OrderExpr, preceded by ", " when text is already
			/// present. Without a path, the column is qualified by schema and table. For example,
			/// with "[" and "]" as quotes and mapSchema returning "dbo.", the text is
			/// "dbo.[UserGroupTypes].[ID] ASC". With a path, CurrentPath is the prefix instead.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string _and = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(_and + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupTypes" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(_and + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			
			/// <summary>
			/// Offers the other two columns as follow-up sorts. Below the top chain, these are
			/// marked as not top, and the first CurrentTable option among PrevBy's ThenBys is
			/// added.
			/// </summary>
			protected override void loadOptions()
			{
				var _thenBysList = new List<SortNode>(new SortNode[] {
					new KindNameSort(false, false, false, false),
					new KindLabelSort(true, false, false, false)
				});
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBysList)
						thenBy.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var thenBy in PrevBy.ThenBys)
						{
							if (thenBy is CurrTableSortBase)
							{
								_thenBysList.Add(thenBy);
								break;
							}
						}
					}
				}
				_thenBys = _thenBysList.ToArray();
			}
		}
		
		/// <summary>
		/// String-keyed counterpart of IDSort for KindName. Its follow-up options are ID and
		/// KindLabel.
		/// </summary>
		public class KindNameSort: SortNode
		{
			public KindNameSort()
			{}

			public KindNameSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
				
			public KindNameSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			
			public override SortNode CreateNode()
			{
				return new KindNameSort();
			}

			public override string Name
			{
				get
				{
					return "KindName";
				}
			}

			public override string Property
			{
				get
				{
					return "KindName";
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
				SortNode _next1 = null;
				Append<T>(ref Enum, out _next1, out Suc);
				if (_next1.CurrThenBy != null && Suc)
					_next1.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Expression<Func<T, string>> body;
				ParameterExpression d;
				if (Provider.p == null)
					d = Expression.Parameter(typeof(T), "d");
				else
					d = Provider.p;
				if (Provider.Accessor == null)
				{
					body = Expression.Lambda(Expression.PropertyOrField(d, "KindName"), d) as Expression<Func<T, string>>;
				}
				else
				{
					body = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "KindName"), d) as Expression<Func<T, string>>;
				}
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Provider.p = p;
				var body = Expression.Lambda(Expression.PropertyOrField(cac, "KindName"), p) as Expression<Func<T, string>>;
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string _and = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(_and + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupTypes" + rspecs._erq + "." + rspecs._elq + "KindName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(_and + sqlexpr.CurrentPath + rspecs._elq + "KindName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			
			protected override void loadOptions()
			{
				var _thenBysList = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new KindLabelSort(true, false, false, false)
				});
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBysList)
						thenBy.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var thenBy in PrevBy.ThenBys)
						{
							if (thenBy is CurrTableSortBase)
							{
								_thenBysList.Add(thenBy);
								break;
							}
						}
					}
				}
				_thenBys = _thenBysList.ToArray();
			}
		}
		
		/// <summary>
		/// String-keyed counterpart of IDSort for KindLabel. Its follow-up options are ID and
		/// KindName.
		/// </summary>
		public class KindLabelSort: SortNode
		{
			public KindLabelSort()
			{}

			public KindLabelSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
				
			public KindLabelSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			
			public override SortNode CreateNode()
			{
				return new KindLabelSort();
			}

			public override string Name
			{
				get
				{
					return "KindLabel";
				}
			}

			public override string Property
			{
				get
				{
					return "KindLabel";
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
				SortNode _next1 = null;
				Append<T>(ref Enum, out _next1, out Suc);
				if (_next1.CurrThenBy != null && Suc)
					_next1.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Expression<Func<T, string>> body;
				ParameterExpression d;
				if (Provider.p == null)
					d = Expression.Parameter(typeof(T), "d");
				else
					d = Provider.p;
				if (Provider.Accessor == null)
				{
					body = Expression.Lambda(Expression.PropertyOrField(d, "KindLabel"), d) as Expression<Func<T, string>>;
				}
				else
				{
					body = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "KindLabel"), d) as Expression<Func<T, string>>;
				}
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				var _asc = Asc.HasValue ? Asc.Value : Ascending;
				Provider.p = p;
				var body = Expression.Lambda(Expression.PropertyOrField(cac, "KindLabel"), p) as Expression<Func<T, string>>;
				var keyCompiled = body.Compile();
				if (Enum is IOrderedQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(body);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(body);
				}
				else if (Enum is IQueryable<T>)
				{
					if (_asc)
						Enum = (Enum as IQueryable<T>).OrderBy(body);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(body);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (_asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(keyCompiled);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(keyCompiled);
				}
				else
				{
					if (_asc)
						Enum = Enum.OrderBy(keyCompiled);
					else
						Enum = Enum.OrderByDescending(keyCompiled);
				}
			}
			
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string _and = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(_and + rspecs.mapSchema("dbo") + rspecs._elq + "UserGroupTypes" + rspecs._erq + "." + rspecs._elq + "KindLabel" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(_and + sqlexpr.CurrentPath + rspecs._elq + "KindLabel" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}
			
			protected override void loadOptions()
			{
				var _thenBysList = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new KindNameSort(false, false, false, false)
				});
				if (!IsTopChain)
				{
					foreach (var thenBy in _thenBysList)
						thenBy.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var thenBy in PrevBy.ThenBys)
						{
							if (thenBy is CurrTableSortBase)
							{
								_thenBysList.Add(thenBy);
								break;
							}
						}
					}
				}
				_thenBys = _thenBysList.ToArray();
			}
		}
		
		/// <summary>
		/// Entity-access node that returns ordering to the current table. Append passes straight to
		/// Next, and ToSql resets the path so later columns are qualified by table again.
		/// </summary>
		public class CurrTableSort: CurrTableSortBase
		{
			public override string SetTypeID
			{
				get
				{
					return "UserGroupTypeSetDS";
				}
			}
			
			private SortNode _next = null;
			
			public CurrTableSort()
			{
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
				SortNode _next1 = null;
				Append<T>(ref Enum, out _next1, out Suc);
				// Unlike the column nodes, the next node may be null here, which happens whenever
				// Next is unset.
				if (_next1 != null && _next1.CurrThenBy != null && Suc)
					_next1.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T>(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if (Next != null)
				{
					Next.Provider.p = Provider.p;
					// Accessor is cleared so the next node reads its property directly off the
					// shared parameter.
					Next.Provider.Accessor = null;
					Next.Append<T>(ref Enum, Asc, out next, out Suc);
				}
			}
			
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if (Next != null)
				{
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append<T>(ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Writes no ORDER BY text. Clearing the join reference and path makes the following
			/// columns use the schema and table prefix.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				joins.CurrentRef = null;
				sqlexpr.CurrentPath = "";
				sqlexpr.PathAppended = false;
			}
			
			/// <summary>
			/// Offers no follow-up options of its own.
			/// </summary>
			protected override void loadOptions()
			{
			}
		}
		#endregion Options
	}
}

#pragma warning restore 1591
