/*
 * Defines the storage contract of the MemberCallback set, and the machinery that turns user-picked
 * sort and filter tokens into ordered, filtered, page-able LINQ queries. GetSortOptions builds a
 * fresh tree of SortTokens, each pairing a QueryProvider, which issues the first OrderBy, with a
 * SortNode whose loadOptions lists the ThenBy columns. _buildSorter walks that tree from a token
 * list, and NextSorters and NextFilters use the same walk to suggest the next token. At query time
 * GenQuery orders Source by the lead column, then FinishQuery appends the chosen ThenBys and
 * missing key columns and ANDs the filter with a predicate built from the previous page's last
 * item. Compiled filters and paging predicates live in two static dictionaries shared by all
 * providers, each used under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Base repository of the MemberCallback set. The abstract members do the storage; the static members
	/// parse and suggest sort and filter tokens; the nested providers build the LINQ queries.
	/// </summary>
	public abstract class MemberCallbackRepoBase : IJointSet
	{
		public MembershipPlusRepoBase RDBContext { get; set; }

		public abstract string NextJoin(string membname, string psetid);

		public abstract bool RepoDoesExist(CallContext cntx);

		public abstract MemberCallbackUpdateResult RepoAddOrUpdate(CallContext cntx, MemberCallback entity);

		public abstract void RepoRemove(CallContext cntx, MemberCallback entity);

		public abstract MemberCallback RepoLookupByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		public abstract MemberCallback RepoLoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		public abstract List<MemberCallback> RepoLookupByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		public abstract UserAppMember LoadUpperUserAppMemberRef(CallContext cntx, MemberCallback entity);

		/// <summary>
		/// queryptr is a SortToken such as the lead token GetRepoQuery returns, whose provider
		/// carries the compiled filter.
		/// </summary>
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

		public abstract IEnumerable<MemberCallback> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<MemberCallback> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract long RepoConstraintQueryCount(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr);

		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, MemberCallbackSetConstraints[] cnstSets, SortToken queryptr);

		public abstract IEnumerable<MemberCallback> RepoConstraintQuery(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<MemberCallback> RepoConstraintQueryAll(CallContext cntx, MemberCallbackSetConstraints constraints, SortToken queryptr, int? maxcount = null);

		/// <summary>
		/// prevlast is the last item of the previous page; when it reaches a provider's GenQuery as
		/// lastItem, null adds no paging predicate.
		/// </summary>
		public abstract MemberCallbackPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, MemberCallback prevlast, int? maxblocks = null);

		public abstract IEnumerable<MemberCallback> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, MemberCallback prevlast);

		/// <summary>
		/// Builds the sort chain from qexpr, or orders by the key (ChannelID, HubID, ApplicationID, UserID) when qexpr is null, then
		/// joins the filter tokens with the set's own filter and loads them into the chain's provider.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, MemberCallbackSet set)
		{
			SortToken tk;
			// With no query expression the four key columns are used in order; the first becomes
			// the lead option and the other three walk down its ThenBy chain, so tk is the
			// ChannelID option.
			if (qexpr == null)
			{
				var otks = new List<QToken>();
				otks.Add(new QToken { TkName = "ChannelID" });
				otks.Add(new QToken { TkName = "HubID" });
				otks.Add(new QToken { TkName = "ApplicationID" });
				otks.Add(new QToken { TkName = "UserID" });
				BuildSorter(otks, out tk);
			}
			else BuildSorter(qexpr.OrderTks, out tk);
			IExpressionNode pexpr = new MemberCallbackFilter();
			string fstr = "";
			// Filter tokens are joined with single spaces, e.g. tokens X, Y, Z give "X Y Z".
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach (QToken qtk in qexpr.FilterTks)
					fstr += (fstr == "" ? "" : " ") + qtk.TkName;
			}
			// A set filter S wraps that as "( X Y Z ) && ( S )"; with no tokens S is used alone.
			if (!string.IsNullOrEmpty(set.SetFilter))
			{
				if (string.IsNullOrEmpty(fstr)) fstr = set.SetFilter;
				else fstr = "( " + fstr + " ) && ( " + set.SetFilter + " )";
			}
			// With no filter text at all InitQuery is never called, so the lead provider keeps a
			// null filter and FinishQuery applies only paging.
			if (fstr != "")
			{
				// ParseBlock returns the node where parsing stopped; anything but the root pexpr,
				// null included, is treated as a malformed filter and throws.
				var expr = (tk.Provider as QueryProvider).ParseBlock(pexpr, fstr);
				if (expr != pexpr) throw new Exception("filter expression error");
				(tk.Provider as QueryProvider).InitQuery(pexpr);
			}
			return tk;
		}

		/// <summary>
		/// Key sorts come first; every other sort gets the key columns as tie-breakers so paging
		/// from the last item sees a total order. CurrentTable is added only when BackTracking is true.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			// Options is what callers see; mlst collects two tokens per key column, eight in all,
			// which become the keys of the CurrentTable provider.
			List<SortToken> Options = new List<SortToken>();
			List<SortToken> mlst = new List<SortToken>();
			SortToken tk;
			// Each key column gets two tokens with consecutive ids: the even one goes only into
			// mlst, the odd one into both lists, so Options holds one token per key column. The
			// string array is the provider's tie-break keys, here the other three key columns.
			tk = new SortToken(new QueryFromChannelID(new string[] { "HubID", "ApplicationID", "UserID" }), new ChannelIDSort(false, false, false), 0);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromChannelID(new string[] { "HubID", "ApplicationID", "UserID" }), new ChannelIDSort(false, false, false), 1);
			Options.Add(tk);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromHubID(new string[] { "ChannelID", "ApplicationID", "UserID" }), new HubIDSort(false, false, false), 2);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromHubID(new string[] { "ChannelID", "ApplicationID", "UserID" }), new HubIDSort(false, false, false), 3);
			Options.Add(tk);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromApplicationID(new string[] { "ChannelID", "HubID", "UserID" }), new ApplicationIDSort(false, false, false), 4);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromApplicationID(new string[] { "ChannelID", "HubID", "UserID" }), new ApplicationIDSort(false, false, false), 5);
			Options.Add(tk);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromUserID(new string[] { "ChannelID", "HubID", "ApplicationID" }), new UserIDSort(false, false, false), 6);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromUserID(new string[] { "ChannelID", "HubID", "ApplicationID" }), new UserIDSort(false, false, false), 7);
			Options.Add(tk);
			mlst.Add(tk);
			// Non-key columns get all four key columns as tie-breaks.
			tk = new SortToken(new QueryFromIsDisconnected(new string[] { "ChannelID", "HubID", "ApplicationID", "UserID" }), new IsDisconnectedSort(false, false, false), 8, true);
			Options.Add(tk);
			tk = new SortToken(new QueryFromLastActiveDate(new string[] { "ChannelID", "HubID", "ApplicationID", "UserID" }), new LastActiveDateSort(false, false, false), 9);
			Options.Add(tk);
			// The sort node flags mark ConnectionID as nullable and SupervisorMode as nullable and
			// wrapped, matching the null checks on those two columns in GetEntityProperty.
			tk = new SortToken(new QueryFromConnectionID(new string[] { "ChannelID", "HubID", "ApplicationID", "UserID" }), new ConnectionIDSort(true, false, false), 10);
			Options.Add(tk);
			tk = new SortToken(new QueryFromSupervisorMode(new string[] { "ChannelID", "HubID", "ApplicationID", "UserID" }), new SupervisorModeSort(true, true, false), 11, true);
			Options.Add(tk);
			// Without BackTracking Options has eight tokens (ids 1, 3, 5, 7 and 8 to 11); with it
			// a ninth, CurrentTable with id 12, whose provider wraps all eight tokens from mlst.
			if (BackTracking)
				Options.Add(new SortToken(new CurrentTableQueryProvider(mlst.ToArray()), new CurrTableSort(), 12));
			return Options;
		}

		/// <summary>
		/// Removes every "," token in place from the caller's list. i fixes the pass count at the
		/// original length and j stays put after a removal, so each element is checked once; e.g.
		/// [A, ",", B]: c=0 keeps A, c=1 removes the comma, c=2 keeps B, giving [A, B].
		/// </summary>
		static void trimOrderExpr(List<QToken> l)
		{
			for (int i = l.Count, j = 0, c = 0; c < i; c++)
			{
				if (l[j].TkName.Trim() == ",") l.RemoveAt(j);
				else j++;
			}
		}

		/// <summary>
		/// Returns the last node of the parsed chain and, through lead, the top-level option it
		/// started from; whether the last token was a direction is dropped.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool IsDir;
			return _buildSorter(sorters, out IsDir, out lead);
		}

		/// <summary>
		/// The first token names a top-level sort option; each later token is a direction for the
		/// current node or a ThenBy of it. An unknown name throws "sort syntax error".
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			lead = null;
			SortToken Sorter = null;
			// Commas are stripped first, so every remaining token is either a column name or
			// asc/desc; the caller's list is changed too.
			trimOrderExpr(sorters);
			int i1 = 0;
			IsDir = false;
			// With no tokens the loop never runs and both the result and lead are null.
			while (i1 < sorters.Count)
			{
				if (i1 == 0)
				{
					// Each call builds a fresh option tree, so the CurrDir and IsNodeSelected
					// values set below belong to this call's tokens only.
					var tks = GetSortOptions(false);
					// SingleOrDefault also throws if two options share a name.
					Sorter = tks.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
					if (Sorter == null) throw new Exception("sort syntax error");
					lead = Sorter;
				}
				else
				{
					// A direction, matched case-insensitively, applies to the node named just
					// before it: Directions[0] for asc, Directions[1] for desc. E.g.
					// [LastActiveDate, desc, UserID] sets LastActiveDate descending, then moves to
					// its UserID ThenBy with IsDir false.
					if (sorters[i1].TkName.ToLower() == "asc" ||
						sorters[i1].TkName.ToLower() == "desc")
					{
						Sorter.CurrDir = sorters[i1].TkName.ToLower() == "asc" ?
							Sorter.Directions[0] : Sorter.Directions[1];
						IsDir = true;
					}
					else
					{
						// Any other name must be one of the current node's ThenBys; the walk moves
						// down one level per name.
						Sorter = Sorter.ThenBys.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
						if (Sorter == null) throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
				i1++;
			}
			// Only the last node reached is flagged as selected.
			if (Sorter != null) Sorter.IsNodeSelected = true;
			return Sorter;
		}

		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken Sorter, lead;
			bool IsDir;
			// The chain typed so far is parsed again from scratch to find where the user is.
			Sorter = _buildSorter(sorters, out IsDir, out lead);
			bool IsEntityAccess = false;
			IEnumerable<SortToken> sortops;
			// Empty input: the top-level options are offered.
			if (Sorter == null) sortops = GetSortOptions(false);
			else
			{
				sortops = Sorter.ThenBys;
				IsEntityAccess = Sorter.IsEntityAccess;
			}
			TokenOptions ret = new TokenOptions();
			ret.Hint = "";
			ret.CanBeClosed = false;
			ret.Options = new List<QToken>();
			// Names are offered at the start, after a direction, or after an entity-access node;
			// otherwise the last token was a column name and only asc or desc may follow. E.g.
			// [ChannelID] yields asc/desc, while [ChannelID, asc] yields ChannelID's ThenBys and
			// can be closed.
			if (Sorter == null || IsDir || Sorter.IsEntityAccess)
			{
				foreach (var op in sortops)
				{
					// Below an entity-access node the CurrentTable option is left out; where it
					// does appear it is shown as "this".
					if (IsEntityAccess && op.Node is CurrTableSortBase) continue;
					QToken tk = new QToken();
					tk.TkName = op.Name;
					if (op.Node is CurrTableSortBase) tk.DisplayAs = "this";
					else tk.DisplayAs = op.DisplayLabel;
					tk.IsEntityAccess = op.IsEntityAccess;
					ret.Options.Add(tk);
				}
				// Closing is allowed only once a column has been chosen; CurrentExpr is the lead's
				// SortExprCode.
				if (lead != null)
				{
					ret.CurrentExpr = lead.SortExprCode;
					ret.CanBeClosed = true;
				}
			}
			else
			{
				// Labels come from the string resources; the token names asc and desc are the ones
				// _buildSorter recognizes.
				QToken tk = new QToken();
				tk.TkName = "asc";
				tk.DisplayAs = StringResources.Ascending;
				tk.IsExternal = true;
				ret.Options.Add(tk);
				tk = new QToken();
				tk.TkName = "desc";
				tk.DisplayAs = StringResources.Descending;
				tk.IsExternal = true;
				ret.Options.Add(tk);
			}
			return ret;
		}

		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken tk;
			// Only the lead's provider is needed, to parse the filter text, but the sort tokens
			// must still be valid or _buildSorter throws.
			BuildSorter(qexpr.OrderTks, out tk);
			IExpressionNode pexpr = new MemberCallbackFilter();
			string fstr = "";
			QToken pstk = null;
			foreach (var qtk in qexpr.FilterTks)
			{
				fstr += (fstr == "" ? "" : " ") + qtk.TkName;
				pstk = qtk;
			}
			// ParseBlock returns the node where parsing stopped, and that node is asked what may
			// follow the partial token tkstr.
			IExpressionNode ocexpr = tk.Provider.ParseBlock(pexpr, fstr);
			List<TextToken> tl;
			string ltext;
			// A null node or a failed match throws "syntax error".
			if (ocexpr == null || !ocexpr.MatchOps(0, tkstr.TrimStart(), out tl, out ltext))
				throw new Exception("syntax error");
			TokenOptions oret = new TokenOptions();
			oret.Hint = ltext;
			// The filter can be closed only when parsing returned to the root node and that node
			// is a completed FilterExpr.
			oret.CanBeClosed = ocexpr == pexpr && ocexpr is FilterExpr && (ocexpr as FilterExpr).IsCompleted;
			if (oret.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
				// refresh true skips the cached Predicates entry and compiles again, so
				// FilterExprCode matches the current text.
				QueryProvider qp = tk.Provider as QueryProvider;
				qp.InitQuery(ocexpr, true);
				oret.CurrentExpr = qp.FilterExprCode;
			}
			oret.Options = new List<QToken>();
			foreach (TextToken tk0 in tl)
			{
				QToken otk = new QToken(){TkType = tk0.TokenType.ToString(), TkName = tk0.Token_, DisplayAs = tk0.Token_};
				oret.Options.Add(otk);
			}
			// With no token suggestions the next input is free text; QuoteVal is set when the hint
			// equals the string-value hint resource.
			if (oret.Options.Count == 0)
				oret.QuoteVal = ltext == StringResources.StrValHint;
			else if (ocexpr is FilterExpr && pstk != null && pstk.TkName != "(")
			{
				for (IExpressionNode nexpr = ocexpr ; nexpr != null ; nexpr = nexpr.Parent_)
				{
					if (nexpr is FilterExpr && (nexpr as FilterExpr).IsGroup)
					{
						oret.Options.Add(new QToken(){TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")"});
						break;
					}
				}
			}
			return oret;
		}

		/// <summary>
		/// Both set type ids name the same set.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID
			{
				get { return "MemberCallbackSetDS"; }
			}

			public override string ParentSetTypeID
			{
				get { return "MemberCallbackSetDS"; }
			}
		}

		/// <summary>
		/// Provider of the CurrentTable option: CreateParser returns null, so it parses no filter
		/// text, and it computes no property path itself, handing node-based lookups on to the
		/// provider of the node's current ThenBy.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{
			public override string SetTypeID
			{
				get { return "MemberCallbackSetDS"; }
			}

			public override string ParentSetTypeID
			{
				get { return "MemberCallbackSetDS"; }
			}

			public override IExpressionNode CreateParser()
			{
				return null;
			}

			/// <summary>
			/// _keys holds the eight key-column tokens from GetSortOptions; CreateCopy passes the
			/// same array reference on.
			/// </summary>
			SortToken[] _keys = null;
			public CurrentTableQueryProvider(SortToken[] keys)
			{
				_keys = keys;
			}

			public override QueryGenerator CreateCopy()
			{
				CurrentTableQueryProvider ret = new CurrentTableQueryProvider(_keys);
				// p, the lambda parameter, is carried over so the copy builds expressions over the
				// same parameter.
				ret.p = p;
				return ret;
			}

			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				// A plain name resolves to an empty path, still counted as one step, and is
				// reported as a successful expression.
				suc = true;
				expr = true;
				steps++;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				// Counts this hop, then reads Node.CurrThenBy's provider, so CurrThenBy must be
				// set.
				steps++;
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				steps++;
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
			}
		}

		public abstract class QueryProvider : QueryProviderBase
		{
			public QueryProvider() { }

			/// <summary>
			/// Source is the unordered collection or query that GenQuery orders; it must be set
			/// before GenQuery runs.
			/// </summary>
			public IEnumerable<MemberCallback> Source { get; set; }

			public abstract IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc);

			/// <summary>
			/// Used as the Predicates key when InitQuery gets a null filter, since Dictionary keys
			/// cannot be null.
			/// </summary>
			static IExpressionNode _nullExprKey = new MemberCallbackFilter();

			/// <summary>
			/// Both caches are static, so every provider instance on every thread shares them, and
			/// they are only touched under a lock on the dictionary itself. Predicates maps a
			/// parsed filter node to [lambda, code text, compiled delegate].
			/// </summary>
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
			/// <summary>
			/// SeqFilters maps "DistinctString_(filter text)" to [lambda, compiled delegate,
			/// parameter, parsed node]; GenSeqPredicates clears it before each insert, so through
			/// that method it holds at most one entry.
			/// </summary>
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

			public override IExpressionNode CreateParser()
			{
				return new MemberCallbackFilter();
			}

			/// <summary>
			/// Builds the "after lastItem" predicate used for keyset paging; null (with suc true) when
			/// there is no lastItem. Results are cached in SeqFilters by the item's key and the filter
			/// text, and reused only for the same lambda parameter d.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, MemberCallback lastItem, string[] Keys, ParameterExpression d,
				out Expression<Func<MemberCallback, bool>> pred, out Func<MemberCallback, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode ret = null;
				if (lastItem == null) return null;
				// GetSeqFilterExpression builds filter text from lastItem's values for Keys; its
				// failure comes back as suc false.
				string filterExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
				if (!suc) return null;
				// E.g. DistinctString "x" and filter text "F" give the key "x_(F)".
				string key = lastItem.DistinctString + "_(" + filterExpr + ")";
				ArrayList al = null;
				lock (SeqFilters)
				if (!SeqFilters.TryGetValue(key, out al) || (al[2] as ParameterExpression) != d)
				{
					IExpressionNode npexpr = CreateParser();
					IExpressionNode ocexpr = this.ParseBlock(npexpr, filterExpr);
					if (ocexpr != null && npexpr == ocexpr)
					{
						// lastItem is embedded as a constant and passed to Output as the second
						// expression, so the generated body can read that item's values.
						ConstantExpression expr1 = Expression.Constant(lastItem);
						string codestr;
						Expression expr = ocexpr.Output(d, expr1, false, out codestr);
						pred = Expression.Lambda<Func<MemberCallback, bool>>(expr, d);
						// Compiled once and cached, so in-memory sources reuse the delegate on
						// later calls with the same key and parameter.
						pred0 = pred.Compile();
						if (al == null)
						{
							al = new ArrayList();
							al.Add(pred);
							al.Add(pred0);
							al.Add(d);
							al.Add(npexpr);
							// Clearing before Add keeps only the newest last item; the previous
							// page's entry is dropped.
							SeqFilters.Clear();
							SeqFilters.Add(key, al);
						}
						else
						{
							al[0] = pred;
							al[1] = pred0;
							al[2] = d;
							al[3] = npexpr;
						}
						ret = npexpr;
					}
					else suc = false;
				}
				else
				{
					pred = al[0] as Expression<Func<MemberCallback, bool>>;
					pred0 = al[1] as Func<MemberCallback, bool>;
					ret = al[3] as IExpressionNode;
				}
				return ret;
			}

			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// currItem is used only for the two nullable columns, but it is read first; with a
				// non-empty Path every segment must resolve to a non-null value or reflection
				// throws before the switch.
				var currItem = GetItem(item, false);
				switch (Name)
				{
					// Each column yields a member path on lastItem with Path spliced in; e.g. Path
					// "" and Name "HubID" give "lastItem.HubID".
					case "ChannelID":
						term = true;
						return "lastItem." + Path + "ChannelID";
					case "HubID":
						term = true;
						return "lastItem." + Path + "HubID";
					case "ApplicationID":
						term = true;
						return "lastItem." + Path + "ApplicationID";
					case "UserID":
						term = true;
						return "lastItem." + Path + "UserID";
					case "IsDisconnected":
						term = true;
						return "lastItem." + Path + "IsDisconnected";
					case "LastActiveDate":
						term = true;
						return "lastItem." + Path + "LastActiveDate";
					case "ConnectionID":
						term = true;
						// For the two nullable columns a null value on the item yields the literal
						// "null" with expr false, so the caller gets a value instead of a member
						// path.
						if (currItem.ConnectionID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem." + Path + "ConnectionID";
					case "SupervisorMode":
						term = true;
						if (currItem.SupervisorMode == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem." + Path + "SupervisorMode";
				}
				// An unknown column name returns "" with suc false.
				suc = false;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				// Node-based lookups default to the "lastItem." prefix.
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// When the previous node was an entity access, only the last Path segment is read
				// from item; otherwise the whole Path is followed.
				var currItem = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				// Prefix false drops "lastItem.", e.g. Path "" and node UserID give "UserID"
				// instead of "lastItem.UserID".
				string pre = Prefix ? "lastItem." : "";
				switch (Node.Name)
				{
					case "ChannelID":
						term = true;
						return pre + Path + "ChannelID";
					case "HubID":
						term = true;
						return pre + Path + "HubID";
					case "ApplicationID":
						term = true;
						return pre + Path + "ApplicationID";
					case "UserID":
						term = true;
						return pre + Path + "UserID";
					case "IsDisconnected":
						term = true;
						return pre + Path + "IsDisconnected";
					case "LastActiveDate":
						term = true;
						return pre + Path + "LastActiveDate";
					case "ConnectionID":
						term = true;
						if (currItem.ConnectionID == null)
						{
							expr = false;
							return "null";
						}
						return pre + Path + "ConnectionID";
					case "SupervisorMode":
						term = true;
						if (currItem.SupervisorMode == null)
						{
							expr = false;
							return "null";
						}
						return pre + Path + "SupervisorMode";
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// Follows Path, a dot-separated list of property names, by reflection from item. With
			/// last=true only the final segment is read.
			/// </summary>
			protected MemberCallback GetItem(object item, bool last)
			{
				// An empty or blank Path means item is the MemberCallback itself.
				if (Path.Trim() == "")
					return item as MemberCallback;
				// E.g. Path "A.B." splits to [A, B]; last false reads item.A.B, last true reads
				// item.B only. Each segment must name a public property of the object it is read
				// from or GetProperty returns null and the call throws; a final value that is not
				// a MemberCallback comes back as null.
				var names = Path.TrimEnd('.').Split('.');
				object ret = item;
				if (last)
					ret = ret.GetType().GetProperty(names[names.Length - 1]).GetValue(ret, null);
				else
				{
					for (int i = 0; i < names.Length; i++)
						ret = ret.GetType().GetProperty(names[i]).GetValue(ret, null);
				}
				return ret as MemberCallback;
			}

			/// <summary>
			/// Tie-break column names, set by each subclass constructor from the arrays in
			/// GetSortOptions.
			/// </summary>
			protected string[] _keys = null;
			/// <summary>
			/// Lambda parameter reused across FinishQuery calls when there is no filter, so the
			/// SeqFilters entry keeps matching.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			/// <summary>
			/// _currFilter and its compiled form _currFilter0 are filled by InitQuery and ANDed
			/// into every page FinishQuery builds.
			/// </summary>
			protected Expression<Func<MemberCallback, bool>> _currFilter = null;
			protected Func<MemberCallback, bool> _currFilter0 = null;
			/// <summary>
			/// The filter's code text from Output; NextFilters returns it as CurrentExpr.
			/// </summary>
			public string FilterExprCode = "";

			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}

			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				ArrayList exprl;
				// The lookup is by node reference unless the node type overrides equality, so a
				// newly parsed node compiles once and later calls with that same node reuse it.
				IExpressionNode key = pexpr == null ? _nullExprKey : pexpr;
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(key, out exprl))
				{
					exprl = new ArrayList();
					if (pexpr != null)
					{
						// A fresh parameter named d per compile; FinishQuery later takes it back
						// from _currFilter.Parameters[0].
						ParameterExpression pfrom = Expression.Parameter(typeof(MemberCallback), "d");
						Expression cac = pexpr.Output(pfrom, out FilterExprCode);
						_currFilter = Expression.Lambda<Func<MemberCallback, bool>>(cac, pfrom);
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						// A null filter caches nulls so FinishQuery applies no filter;
						// FilterExprCode keeps whatever value it already had.
						_currFilter = null;
						_currFilter0 = null;
					}
					// The entry order [lambda, code, delegate] must match the reads in the else
					// branch.
					exprl.Add(_currFilter);
					exprl.Add(FilterExprCode);
					exprl.Add(_currFilter0);
					Predicates[key] = exprl;
				}
				else
				{
					_currFilter = exprl[0] as Expression<Func<MemberCallback, bool>>;
					FilterExprCode = exprl[1] as string;
					_currFilter0 = exprl[2] as Func<MemberCallback, bool>;
				}
			}

			/// <summary>
			/// Applies the chosen ThenBy chain and the tie-break keys to the ordered source, then the
			/// paging predicate ANDed with the current filter. Returns null with suc false on failure.
			/// </summary>
			protected IEnumerable<MemberCallback> FinishQuery(CallContext cntx, IEnumerable<MemberCallback> ret, MemberCallback lastItem, out bool suc)
			{
				suc = true;
				// First the user's ThenBy chain below the lead, applied node by node through
				// UpdateQuery; ret arrives already ordered by the lead column, so these become
				// ThenBy calls.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if (!suc) return null;
				}
				// Then each tie-break key the user did not already put on the forward path is
				// appended in the lead's direction, skipping entity-access nodes and nodes right
				// below one. E.g. a ChannelID ascending lead with keys HubID, ApplicationID,
				// UserID and HubID on the path gets ApplicationID and UserID appended ascending.
				if (_keys != null && _keys.Length > 0)
				{
					var aftlst = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var fplst = Sorter.ForwardPath;
					foreach (var nd in aftlst)
					{
						if (nd.IsEntityAccess || (nd.PrevBy != null && nd.PrevBy.IsEntityAccess))
							continue;
						bool found = false;
						foreach (var fnd in fplst)
						{
							if (fnd.Name == nd.Name) { found = true; break; }
						}
						if (!found)
						{
							// CurrDir is copied so the node reports the direction it is actually
							// sorted in.
							nd.CurrDir = Sorter.CurrDir;
							SortNode cnd;
							nd.Node.Append(ref ret, Sorter.Ascending, out cnd, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<MemberCallback, bool>> pred = null;
				Func<MemberCallback, bool> pred0 = null;
				Func<MemberCallback, bool> pred1 = null;
				ParameterExpression pfrom;
				// The paging predicate must use the filter's own parameter so both bodies can live
				// in one lambda; with no filter the provider's kept parameter is used.
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(MemberCallback), "d");
					pfrom = curr_lambda_para;
				}
				// A null lastItem gives no paging predicate and leaves suc true.
				GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;
				if (_currFilter != null)
				{
					if (pred != null)
					{
						// With both present, queryable sources get one expression joined by
						// AndAlso, and in-memory sources a delegate that runs the filter only when
						// the paging test passes.
						pred = Expression.Lambda<Func<MemberCallback, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), pfrom);
						var seq0 = pred0;
						pred1 = (d => seq0(d) && _currFilter0(d));
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					// Queryable sources get the expression so their query provider can translate
					// it; in-memory sources get a compiled delegate, the combined one when it
					// exists.
					if (ret is IQueryable<MemberCallback>)
						ret = (ret as IQueryable<MemberCallback>).Where(pred);
					else ret = ret.Where(pred1 != null ? pred1 : pred0);
				}
				return ret;
			}
		}

		#region Providers
		/// <summary>
		/// Lead provider for ChannelID: GenQuery starts the order on ChannelID and FinishQuery adds
		/// the rest; GetSortOptions gives it HubID, ApplicationID and UserID as tie-break keys.
		/// </summary>
		public class QueryFromChannelID : QueryProvider
		{
			public QueryFromChannelID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromChannelID ret = new QueryFromChannelID(this._keys);
				// The copy keeps the same keys array and lambda parameter.
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// The IQueryable branch keeps an expression tree for the query provider; otherwise
				// LINQ to Objects sorts in memory. Either way ret is ordered, so the nodes
				// FinishQuery appends become ThenBy calls.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.ChannelID);
					else ret = Source.OrderBy(d => d.ChannelID);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.ChannelID);
					else ret = Source.OrderByDescending(d => d.ChannelID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for HubID, with ChannelID, ApplicationID and UserID as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromHubID : QueryProvider
		{
			public QueryFromHubID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromHubID ret = new QueryFromHubID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// Lead direction comes from the sorter; FinishQuery then adds the chain, the
				// tie-breaks and the filter.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.HubID);
					else ret = Source.OrderBy(d => d.HubID);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.HubID);
					else ret = Source.OrderByDescending(d => d.HubID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for ApplicationID, with ChannelID, HubID and UserID as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromApplicationID : QueryProvider
		{
			public QueryFromApplicationID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromApplicationID ret = new QueryFromApplicationID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// Ordered first by ApplicationID; equal values are split by the ThenBys
				// FinishQuery appends.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.ApplicationID);
					else ret = Source.OrderBy(d => d.ApplicationID);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.ApplicationID);
					else ret = Source.OrderByDescending(d => d.ApplicationID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for UserID, with ChannelID, HubID and ApplicationID as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromUserID : QueryProvider
		{
			public QueryFromUserID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromUserID ret = new QueryFromUserID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// Ordered first by UserID; equal values are split by the ThenBys FinishQuery
				// appends.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.UserID);
					else ret = Source.OrderBy(d => d.UserID);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.UserID);
					else ret = Source.OrderByDescending(d => d.UserID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for IsDisconnected, with all four key columns as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromIsDisconnected : QueryProvider
		{
			public QueryFromIsDisconnected(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromIsDisconnected ret = new QueryFromIsDisconnected(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// A bool key: ascending puts false before true, so almost every row ties and the
				// key columns appended by FinishQuery set the order within each half.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.IsDisconnected);
					else ret = Source.OrderBy(d => d.IsDisconnected);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.IsDisconnected);
					else ret = Source.OrderByDescending(d => d.IsDisconnected);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for LastActiveDate, with all four key columns as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromLastActiveDate : QueryProvider
		{
			public QueryFromLastActiveDate(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromLastActiveDate ret = new QueryFromLastActiveDate(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// Ascending puts the earliest date first; rows with the same date are split by the
				// key columns.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.LastActiveDate);
					else ret = Source.OrderBy(d => d.LastActiveDate);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.LastActiveDate);
					else ret = Source.OrderByDescending(d => d.LastActiveDate);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for ConnectionID, with all four key columns as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromConnectionID : QueryProvider
		{
			public QueryFromConnectionID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromConnectionID ret = new QueryFromConnectionID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// ConnectionID can be null; in memory the default string comparer puts nulls first
				// when ascending.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.ConnectionID);
					else ret = Source.OrderBy(d => d.ConnectionID);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.ConnectionID);
					else ret = Source.OrderByDescending(d => d.ConnectionID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Lead provider for SupervisorMode, with all four key columns as tie-break keys in
		/// GetSortOptions.
		/// </summary>
		public class QueryFromSupervisorMode : QueryProvider
		{
			public QueryFromSupervisorMode(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromSupervisorMode ret = new QueryFromSupervisorMode(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<MemberCallback> GenQuery(CallContext cntx, MemberCallback lastItem, out bool suc)
			{
				IEnumerable<MemberCallback> ret;
				// A nullable bool key: in memory the default comparer orders null, then false,
				// then true when ascending.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderBy(d => d.SupervisorMode);
					else ret = Source.OrderBy(d => d.SupervisorMode);
				}
				else
				{
					if (Source is IQueryable<MemberCallback>)
						ret = (Source as IQueryable<MemberCallback>).OrderByDescending(d => d.SupervisorMode);
					else ret = Source.OrderByDescending(d => d.SupervisorMode);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		#endregion

		#region SortNodes
		/// <summary>
		/// Sort node for ChannelID as a step of a chain: it adds the column's key to an existing
		/// order, writes its ORDER BY fragment, and lists the other seven columns as further
		/// ThenBys.
		/// </summary>
		public class ChannelIDSort : SortNode
		{
			public ChannelIDSort() { }
			/// <summary>
			/// The three-argument form leaves IsBool at its default.
			/// </summary>
			public ChannelIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public ChannelIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			/// <summary>
			/// Returns a node with default flags, not a copy of this node's flags.
			/// </summary>
			public override SortNode CreateNode()
			{
				return new ChannelIDSort();
			}

			public override string Name
			{
				get { return "ChannelID"; }
			}

			public override string Property
			{
				get { return "ChannelID"; }
			}

			/// <summary>
			/// Next is always null and setting it does nothing; a chain continues through
			/// CurrThenBy instead.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this key, then recurses into CurrThenBy until a node has none or a step
			/// fails; ntk is this node, since Order sets next to this.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				// A null Asc means the node's own Ascending.
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Uses the provider's lambda parameter when one exists, else a new d; the key is
				// read from Provider.Accessor when set, else from the parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Stores p on the provider so later Append calls without a parameter reuse it.
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// PropertyOrField throws unless cac has a ChannelID member, and the as cast yields
				// null, making Compile throw, unless that member is a string.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ChannelID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// IOrderedQueryable is tested before IQueryable because an ordered queryable is
				// also a queryable and must get ThenBy to keep the earlier keys;
				// IOrderedEnumerable likewise comes before the plain enumerable case.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// The separator is added only when OrderExpr already has a term; e.g. after "X
				// ASC" a descending node appends ", table.ChannelID DESC" with the dialect's
				// quotes.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				// Without an appended path the column is qualified by mapSchema("dbo") and the
				// quoted MemberCallbacks table; with one, by sqlexpr.CurrentPath.
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "ChannelID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ChannelID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// The other seven columns, with ConnectionID nullable, SupervisorMode nullable and
				// wrapped, and IsDisconnected and SupervisorMode marked bool.
				var mlst = new List<SortNode>(new SortNode[] {
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Below the top chain the options are flagged non-top, and the first
				// CurrTableSortBase option of the previous node is added, so CurrentTable stays
				// reachable from a nested node whose predecessor offered it.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for HubID as a step of a chain, with the same append, SQL and option rules as
		/// ChannelIDSort.
		/// </summary>
		public class HubIDSort : SortNode
		{
			public HubIDSort() { }
			public HubIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public HubIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new HubIDSort();
			}

			public override string Name
			{
				get { return "HubID"; }
			}

			public override string Property
			{
				get { return "HubID"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the HubID key, then hands on to CurrThenBy while each step succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// cac must expose HubID as a string, or the selector is null and Compile throws.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "HubID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the schema-and-table-qualified or
				// path-qualified HubID with its direction.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "HubID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "HubID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except HubID, with the same flags as in the ChannelID
				// node.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for ApplicationID as a step of a chain, with the same append, SQL and option
		/// rules as ChannelIDSort.
		/// </summary>
		public class ApplicationIDSort : SortNode
		{
			public ApplicationIDSort() { }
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

			public override SortNode CreateNode()
			{
				return new ApplicationIDSort();
			}

			public override string Name
			{
				get { return "ApplicationID"; }
			}

			public override string Property
			{
				get { return "ApplicationID"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the ApplicationID key, then hands on to CurrThenBy while each step succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// cac must expose ApplicationID as a string, or the selector is null and Compile
				// throws.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ApplicationID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified ApplicationID
				// column with ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except ApplicationID.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for UserID as a step of a chain, with the same append, SQL and option rules as
		/// ChannelIDSort.
		/// </summary>
		public class UserIDSort : SortNode
		{
			public UserIDSort() { }
			public UserIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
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

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the UserID key, then hands on to CurrThenBy while each step succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// cac must expose UserID as a string, or the selector is null and Compile throws.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified UserID column with
				// ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except UserID.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the bool IsDisconnected column as a step of a chain.
		/// </summary>
		public class IsDisconnectedSort : SortNode
		{
			public IsDisconnectedSort() { }
			public IsDisconnectedSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public IsDisconnectedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new IsDisconnectedSort();
			}

			public override string Name
			{
				get { return "IsDisconnected"; }
			}

			public override string Property
			{
				get { return "IsDisconnected"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the IsDisconnected key, then hands on to CurrThenBy while each step
			/// succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// The key type here is bool, so cac must expose IsDisconnected as a non-nullable
				// bool for the cast to succeed.
				Expression<Func<T, bool>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "IsDisconnected"), p) as Expression<Func<T, bool>>;
				Func<T, bool> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified IsDisconnected
				// column with ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "IsDisconnected" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "IsDisconnected" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except IsDisconnected; the four key columns come first.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the LastActiveDate column as a step of a chain.
		/// </summary>
		public class LastActiveDateSort : SortNode
		{
			public LastActiveDateSort() { }
			public LastActiveDateSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public LastActiveDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new LastActiveDateSort();
			}

			public override string Name
			{
				get { return "LastActiveDate"; }
			}

			public override string Property
			{
				get { return "LastActiveDate"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the LastActiveDate key, then hands on to CurrThenBy while each step
			/// succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// The key type is DateTime, so cac must expose LastActiveDate as a non-nullable
				// DateTime for the cast to succeed.
				Expression<Func<T, DateTime>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "LastActiveDate"), p) as Expression<Func<T, DateTime>>;
				Func<T, DateTime> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified LastActiveDate
				// column with ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "LastActiveDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "LastActiveDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except LastActiveDate.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new ConnectionIDSort(true, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the ConnectionID column, which can hold null, as a step of a chain.
		/// </summary>
		public class ConnectionIDSort : SortNode
		{
			public ConnectionIDSort() { }
			public ConnectionIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public ConnectionIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new ConnectionIDSort();
			}

			public override string Name
			{
				get { return "ConnectionID"; }
			}

			public override string Property
			{
				get { return "ConnectionID"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the ConnectionID key, then hands on to CurrThenBy while each step succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// The key type is string, so null values are sorted rather than skipped; cac must
				// expose ConnectionID as a string.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ConnectionID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified ConnectionID column
				// with ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "ConnectionID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ConnectionID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except ConnectionID.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new SupervisorModeSort(true, true, true, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the nullable bool SupervisorMode column as a step of a chain.
		/// </summary>
		public class SupervisorModeSort : SortNode
		{
			public SupervisorModeSort() { }
			public SupervisorModeSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public SupervisorModeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new SupervisorModeSort();
			}

			public override string Name
			{
				get { return "SupervisorMode"; }
			}

			public override string Property
			{
				get { return "SupervisorMode"; }
			}

			/// <summary>
			/// Next is fixed at null; further steps come from CurrThenBy.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends the SupervisorMode key, then hands on to CurrThenBy while each step
			/// succeeds.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Parameter and accessor come from the provider, falling back to a new d and the
				// parameter itself.
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Provider.p = p;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			/// <summary>
			/// Adds this key as a ThenBy when Enum is already ordered and as an OrderBy otherwise. A
			/// null Asc uses the node's own direction.
			/// </summary>
			void Order<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				// The key type is bool?, so cac must expose SupervisorMode as a nullable bool for
				// the cast to succeed.
				Expression<Func<T, bool?>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "SupervisorMode"), p) as Expression<Func<T, bool?>>;
				Func<T, bool?> KeySelector = KeySelectorExpr.Compile();
				// Ordered inputs get ThenBy to keep earlier keys; unordered ones get a new
				// OrderBy.
				if (Enum is IOrderedQueryable<T>)
				{
					if (asc) Enum = (Enum as IOrderedQueryable<T>).ThenBy(KeySelectorExpr);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(KeySelectorExpr);
				}
				else if (Enum is IQueryable<T>)
				{
					if (asc) Enum = (Enum as IQueryable<T>).OrderBy(KeySelectorExpr);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(KeySelectorExpr);
				}
				else if (Enum is IOrderedEnumerable<T>)
				{
					if (asc) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(KeySelector);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(KeySelector);
				}
				else
				{
					if (asc) Enum = Enum.OrderBy(KeySelector);
					else Enum = Enum.OrderByDescending(KeySelector);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Appends ", " only after an existing term, then the qualified SupervisorMode
				// column with ASC or DESC.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "MemberCallbacks" + rspecs._erq + "." + rspecs._elq + "SupervisorMode" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "SupervisorMode" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBys are every column except SupervisorMode.
				var mlst = new List<SortNode>(new SortNode[] {
					new ChannelIDSort(false, false, false, false),
					new HubIDSort(false, false, false, false),
					new ApplicationIDSort(false, false, false, false),
					new UserIDSort(false, false, false, false),
					new IsDisconnectedSort(false, false, true, false),
					new LastActiveDateSort(false, false, false, false),
					new ConnectionIDSort(true, false, false, false) });
				// Nested nodes are flagged non-top and inherit the predecessor's CurrentTable
				// option, if it has one.
				if (!IsTopChain)
				{
					foreach (var nd in mlst)
						nd.IsTopChain = false;
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							if (fdt is CurrTableSortBase)
							{
								mlst.Add(fdt); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// A pass-through node: it adds no key of its own and hands the append on to Next at the
		/// root level, with Accessor cleared.
		/// </summary>
		public class CurrTableSort : CurrTableSortBase
		{
			public override string SetTypeID
			{
				get { return "MemberCallbackSetDS"; }
			}

			SortNode _next = null;
			/// <summary>
			/// IsEntityAccess true makes NextSorters offer names right after this node and hide
			/// CurrentTable beneath it, and makes FinishQuery skip this node and the nodes right
			/// below it as tie-breaks.
			/// </summary>
			public CurrTableSort() { IsEntityAccess = true; }

			public override string Name
			{
				get { return "CurrentTable"; }
			}

			public override string Property
			{
				get { return "CurrentTable"; }
			}

			/// <summary>
			/// Unlike the column nodes, Next is settable, and it is where this node sends the
			/// append.
			/// </summary>
			public override SortNode Next
			{
				get { return _next; }
				set { _next = value; }
			}

			public override SortNode CreateNode()
			{
				return new CurrTableSort();
			}

			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				// ntk is null when Next is unset, hence the extra null check before recursing.
				if (ntk != null && ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				// With no Next nothing is appended and next stays null, which still counts as
				// success.
				next = null;
				if (Next != null)
				{
					// Next gets this provider's parameter and a cleared Accessor, so its key
					// selector reads the column straight from the parameter.
					Next.Provider.p = Provider.p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if (Next != null)
				{
					// The same hand-off with the caller's parameter; cac is not passed on.
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Clears the current join and path, so the column nodes that follow write the
				// schema-and-table-qualified form.
				joins.CurrentRef = null;
				sqlexpr.CurrentPath = "";
				sqlexpr.PathAppended = false;
			}

			/// <summary>
			/// No ThenBy options of its own are loaded.
			/// </summary>
			protected override void loadOptions()
			{
			}
		}

		#endregion
	}
}
