/*
 * Turns token lists into sort chains and filters over ShortMessageAttachment items, and suggests
 * the next valid token while such an expression is being typed. GetRepoQuery picks a sort option
 * by name and joins the filter tokens with the set's own filter. It then parses that text and
 * compiles it into the chosen option's QueryProvider. When a query runs, each QueryFrom* provider
 * orders Source by one property. FinishQuery then adds the ThenBy chain, the key tie-breakers and
 * a paging predicate built from the last item of the previous page. The sort nodes add one
 * ordering key each, to LINQ or to an SQL ORDER BY. Compiled predicates live in two static caches
 * that every provider instance shares under locks, and the abstract Repo* members are left to a
 * derived class for storage.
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
	/// Base repository of the ShortMessageAttachment set. The abstract members do the storage; the static members
	/// parse and suggest sort and filter tokens; the nested providers build the LINQ queries.
	/// </summary>
	public abstract class ShortMessageAttachmentRepoBase : IJointSet
	{
		/// <summary>
		/// Context repository for this set; nothing in this class assigns or reads it, so the owner
		/// must set it.
		/// </summary>
		public MembershipPlusRepoBase RDBContext { get; set; }

		/// <summary>
		/// The abstract members down to RepoGetPageItems are the storage operations a concrete
		/// repository supplies; none of the static or query-building code in this class calls them.
		/// </summary>
		public abstract string NextJoin(string membname, string psetid);

		public abstract bool RepoDoesExist(CallContext cntx);

		public abstract ShortMessageAttachmentUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessageAttachment entity);

		public abstract void RepoRemove(CallContext cntx, ShortMessageAttachment entity);

		public abstract ShortMessageAttachment RepoLookupByKey(CallContext cntx, string _ID);

		public abstract ShortMessageAttachment RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		public abstract List<ShortMessageAttachment> RepoLookupByNature(CallContext cntx, string _ID);

		public abstract Tuple<byte[], bool> RepoLoadEntityMsgData(CallContext cntx, string _ID);

		public abstract void RepoUpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);

		public abstract ShortMessage LoadUpperShortMessageRef(CallContext cntx, ShortMessageAttachment entity);

		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

		public abstract IEnumerable<ShortMessageAttachment> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<ShortMessageAttachment> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract long RepoConstraintQueryCount(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr);

		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageAttachmentSetConstraints[] cnstSets, SortToken queryptr);

		public abstract IEnumerable<ShortMessageAttachment> RepoConstraintQuery(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<ShortMessageAttachment> RepoConstraintQueryAll(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, SortToken queryptr, int? maxcount = null);

		public abstract ShortMessageAttachmentPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAttachment prevlast, int? maxblocks = null);

		public abstract IEnumerable<ShortMessageAttachment> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageAttachment prevlast);

		/// <summary>
		/// Builds the sort chain from qexpr, or orders by the key (ID) when qexpr is null, then
		/// joins the filter tokens with the set's own filter and loads them into the chain's provider.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, ShortMessageAttachmentSet set)
		{
			SortToken tk;
			// With no query expression the chain starts from the option named "ID", so results
			// still come back in a fixed order.
			if (qexpr == null)
			{
				var otks = new List<QToken>();
				otks.Add(new QToken { TkName = "ID" });
				BuildSorter(otks, out tk);
			}
			else BuildSorter(qexpr.OrderTks, out tk);
			// A fresh filter root for each call. ParseBlock must end on this same node for the
			// text to count as one complete expression; any other result means the text stopped
			// part way and is rejected below.
			IExpressionNode pexpr = new ShortMessageAttachmentFilter();
			string fstr = "";
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				// Filter tokens are joined with single spaces, so tokens A, B and C become "A B
				// C".
				foreach (QToken qtk in qexpr.FilterTks)
					fstr += (fstr == "" ? "" : " ") + qtk.TkName;
			}
			if (!string.IsNullOrEmpty(set.SetFilter))
			{
				// The user filter is wrapped so that its operators cannot bind to the set filter.
				// For example, fstr "A || B" with SetFilter "S" becomes "( A || B ) && ( S )",
				// which keeps S applied to both branches.
				if (string.IsNullOrEmpty(fstr)) fstr = set.SetFilter;
				else fstr = "( " + fstr + " ) && ( " + set.SetFilter + " )";
			}
			// With no filter text at all, parsing and InitQuery are skipped.
			if (fstr != "")
			{
				// Parsing goes through the lead token's provider, the same one that will later run
				// GenQuery with the compiled filter.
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
			// Options is what callers choose from; mlst collects the key sort tokens that the
			// CurrentTable option will use.
			List<SortToken> Options = new List<SortToken>();
			List<SortToken> mlst = new List<SortToken>();
			SortToken tk;
			// The token with index 0 goes only into mlst and is never offered as a choice. The ID
			// token with index 1 is both offered and used as a key. ID-based providers get an
			// empty key list because ID is already their sort column.
			tk = new SortToken(new QueryFromID(new string[] {  }), new IDSort(false, false, false), 0);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromID(new string[] {  }), new IDSort(false, false, false), 1);
			Options.Add(tk);
			mlst.Add(tk);
			// Every non-ID option gets the key list {"ID"}, which FinishQuery reads to append ID
			// after the chosen column. The first flag (IsNullable) is true for DataLastModified,
			// DataLink and DataMimeType, the same three properties that GetEntityProperty checks
			// for null.
			tk = new SortToken(new QueryFromDataLastModified(new string[] { "ID" }), new DataLastModifiedSort(true, true, false), 2);
			Options.Add(tk);
			tk = new SortToken(new QueryFromDataLink(new string[] { "ID" }), new DataLinkSort(true, false, false), 3);
			Options.Add(tk);
			tk = new SortToken(new QueryFromDataMimeType(new string[] { "ID" }), new DataMimeTypeSort(true, false, false), 4);
			Options.Add(tk);
			tk = new SortToken(new QueryFromMessageID(new string[] { "ID" }), new MessageIDSort(false, false, false), 5);
			Options.Add(tk);
			// Only with BackTracking does the CurrentTable option appear, built over the key
			// tokens in mlst. NextSorters and _buildSorter call this with false, so it is never
			// matched by name there.
			if (BackTracking)
				Options.Add(new SortToken(new CurrentTableQueryProvider(mlst.ToArray()), new CurrTableSort(), 6));
			return Options;
		}

		/// <summary>
		/// Removes comma tokens in place and changes the caller's list. i holds the original count
		/// and c counts the tokens examined; j only advances past tokens that stay. Example: ["ID",
		/// ",", "asc"]: c=0 keeps "ID" (j=1); c=1 removes ","; c=2 keeps "asc" at j=1, leaving
		/// ["ID","asc"]. A token of " , " is removed too, because it is trimmed first.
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
		/// Returns the last node in the chain, while lead receives the top-level option.
		/// GetRepoQuery and NextFilters work through lead, whose Provider runs the query.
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
			// Trace of ["DataLink","desc","ID"]: token 0 selects the DataLink option as both
			// Sorter and lead. "desc" sets that node's direction to Directions[1] and IsDir=true.
			// "ID" moves Sorter to DataLink's ThenBy named ID with IsDir=false. That ID node is
			// returned. An empty list returns null with lead null and IsDir false.
			lead = null;
			SortToken Sorter = null;
			trimOrderExpr(sorters);
			int i1 = 0;
			IsDir = false;
			while (i1 < sorters.Count)
			{
				if (i1 == 0)
				{
					// GetSortOptions builds new tokens on every call, so the direction and
					// selection flags set below land on objects owned by this call's chain.
					var tks = GetSortOptions(false);
					Sorter = tks.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
					if (Sorter == null) throw new Exception("sort syntax error");
					lead = Sorter;
				}
				else
				{
					// Direction words are matched in any case, so "ASC" and "Desc" work. A
					// direction changes the current node in place and does not move along the
					// chain.
					if (sorters[i1].TkName.ToLower() == "asc" ||
						sorters[i1].TkName.ToLower() == "desc")
					{
						Sorter.CurrDir = sorters[i1].TkName.ToLower() == "asc" ?
							Sorter.Directions[0] : Sorter.Directions[1];
						// IsDir tells NextSorters whether the last token was a direction or a
						// property name.
						IsDir = true;
					}
					else
					{
						Sorter = Sorter.ThenBys.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
						if (Sorter == null) throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
				i1++;
			}
			// Only the final node is flagged as selected; earlier nodes keep whatever flag they
			// had.
			if (Sorter != null) Sorter.IsNodeSelected = true;
			return Sorter;
		}

		/// <summary>
		/// Works out which tokens may follow sorters. Before any token, or after a direction, or at
		/// an entity-access node, it offers the current node's ThenBys (or the top options). Right
		/// after a property name it offers only asc and desc, so each column gets a direction
		/// before the chain can continue.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken Sorter, lead;
			bool IsDir;
			Sorter = _buildSorter(sorters, out IsDir, out lead);
			bool IsEntityAccess = false;
			IEnumerable<SortToken> sortops;
			if (Sorter == null) sortops = GetSortOptions(false);
			else
			{
				sortops = Sorter.ThenBys;
				// IsEntityAccess stays false when there is no sorter yet, so the skip below then
				// filters nothing.
				IsEntityAccess = Sorter.IsEntityAccess;
			}
			TokenOptions ret = new TokenOptions();
			ret.Hint = "";
			ret.CanBeClosed = false;
			ret.Options = new List<QToken>();
			// At an entity-access node the ThenBys are offered without waiting for a direction;
			// the next line hides CurrentTable entries there.
			if (Sorter == null || IsDir || Sorter.IsEntityAccess)
			{
				foreach (var op in sortops)
				{
					if (IsEntityAccess && op.Node is CurrTableSortBase) continue;
					QToken tk = new QToken();
					tk.TkName = op.Name;
					// CurrentTable entries are shown as "this", every other option by its
					// DisplayLabel.
					if (op.Node is CurrTableSortBase) tk.DisplayAs = "this";
					else tk.DisplayAs = op.DisplayLabel;
					tk.IsEntityAccess = op.IsEntityAccess;
					ret.Options.Add(tk);
				}
				// The expression can be closed once at least one column is chosen, and CurrentExpr
				// shows the whole chain as code through the lead.
				if (lead != null)
				{
					ret.CurrentExpr = lead.SortExprCode;
					ret.CanBeClosed = true;
				}
			}
			else
			{
				// CanBeClosed stays false here, so a direction must be chosen before the sort can
				// be closed.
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

		/// <summary>
		/// Computes completions for a filter being typed. The sort chain is built only to reach a
		/// provider that can parse. The parse may stop on a deeper node than the root; that node
		/// matches tkstr and returns candidate tokens in tl and a hint in ltext. A parse failure or
		/// no match throws "syntax error".
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken tk;
			BuildSorter(qexpr.OrderTks, out tk);
			IExpressionNode pexpr = new ShortMessageAttachmentFilter();
			string fstr = "";
			// pstk ends as the last filter token, or null when there are none. Its value decides
			// below whether ")" may be offered.
			QToken pstk = null;
			foreach (var qtk in qexpr.FilterTks)
			{
				fstr += (fstr == "" ? "" : " ") + qtk.TkName;
				pstk = qtk;
			}
			IExpressionNode ocexpr = tk.Provider.ParseBlock(pexpr, fstr);
			List<TextToken> tl;
			string ltext;
			if (ocexpr == null || !ocexpr.MatchOps(0, tkstr.TrimStart(), out tl, out ltext))
				throw new Exception("syntax error");
			TokenOptions oret = new TokenOptions();
			oret.Hint = ltext;
			// Closable only when parsing ended back on the root, the root is a FilterExpr and it
			// reports itself completed, so an open group or a dangling operator keeps it open.
			oret.CanBeClosed = ocexpr == pexpr && ocexpr is FilterExpr && (ocexpr as FilterExpr).IsCompleted;
			if (oret.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
				QueryProvider qp = tk.Provider as QueryProvider;
				// refresh=true forces a recompile and overwrites any cached Predicates entry for
				// this root. The point is to read FilterExprCode, the code text of the finished
				// filter.
				qp.InitQuery(ocexpr, true);
				oret.CurrentExpr = qp.FilterExprCode;
			}
			oret.Options = new List<QToken>();
			foreach (TextToken tk0 in tl)
			{
				QToken otk = new QToken(){TkType = tk0.TokenType.ToString(), TkName = tk0.Token_, DisplayAs = tk0.Token_};
				oret.Options.Add(otk);
			}
			// No candidates means the next input is free text. QuoteVal is set when the hint is
			// the string-value hint, so the value must be entered quoted.
			if (oret.Options.Count == 0)
				oret.QuoteVal = ltext == StringResources.StrValHint;
			else if (ocexpr is FilterExpr && pstk != null && pstk.TkName != "(")
			{
				// Walks up from the node where parsing stopped. The first enclosing group found
				// adds a ")" option, so a group can be closed once its contents are a complete
				// filter. It is not offered right after "(" or before any token.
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
		/// Set type IDs shared by every QueryFrom* provider; both the set and its parent report the
		/// same ID.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID
			{
				get { return "ShortMessageAttachmentSetDS"; }
			}

			public override string ParentSetTypeID
			{
				get { return "ShortMessageAttachmentSetDS"; }
			}
		}

		/// <summary>
		/// Provider of the CurrentTable option. It has no parser of its own and sends node-based
		/// property lookups to the provider of the node's CurrThenBy.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{
			public override string SetTypeID
			{
				get { return "ShortMessageAttachmentSetDS"; }
			}

			public override string ParentSetTypeID
			{
				get { return "ShortMessageAttachmentSetDS"; }
			}

			/// <summary>
			/// Returning null means a filter cannot be parsed against this provider.
			/// </summary>
			public override IExpressionNode CreateParser()
			{
				return null;
			}

			SortToken[] _keys = null;
			public CurrentTableQueryProvider(SortToken[] keys)
			{
				_keys = keys;
			}

			/// <summary>
			/// The copy shares the same keys array and lambda parameter p, so expressions built
			/// from either instance use the same parameter.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				CurrentTableQueryProvider ret = new CurrentTableQueryProvider(_keys);
				ret.p = p;
				return ret;
			}

			/// <summary>
			/// Adds one to steps and reports success with an empty path, so it contributes no
			/// property text.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps++;
				return "";
			}

			/// <summary>
			/// Counts this node as one step, then lets the provider of the node's CurrThenBy
			/// produce the text for that node, which may count further steps.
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
		/// Base of the five single-property providers. Subclasses put their first OrderBy on Source
		/// in GenQuery and then call FinishQuery, which adds everything else from the fields below.
		/// </summary>
		public abstract class QueryProvider : QueryProviderBase
		{
			public QueryProvider() { }

			/// <summary>
			/// Must be set before GenQuery runs, because GenQuery orders it directly. An IQueryable
			/// keeps the query as an expression tree; any other sequence uses compiled delegates.
			/// </summary>
			public IEnumerable<ShortMessageAttachment> Source { get; set; }

			public abstract IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc);

			/// <summary>
			/// Dictionary keys cannot be null, so InitQuery(null) stores its entry under this one
			/// shared node.
			/// </summary>
			static IExpressionNode _nullExprKey = new ShortMessageAttachmentFilter();

			/// <summary>
			/// Static and shared by every provider instance and thread, so all access is done under
			/// lock(Predicates). Each entry holds the filter lambda, its code text and its compiled
			/// delegate, in that order; InitQuery reads them back by position.
			/// </summary>
			protected static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
			/// <summary>
			/// Holds at most one entry, because GenSeqPredicates clears it before adding a new one.
			/// An entry holds the paging lambda, its compiled delegate, the lambda parameter it was
			/// built on and the parsed root, by position.
			/// </summary>
			protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();

			public override IExpressionNode CreateParser()
			{
				return new ShortMessageAttachmentFilter();
			}

			/// <summary>
			/// Builds the "after lastItem" predicate used for keyset paging; null (with suc true) when
			/// there is no lastItem. Results are cached in SeqFilters by the item's key and the filter
			/// text, and reused only for the same lambda parameter d.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, ShortMessageAttachment lastItem, string[] Keys, ParameterExpression d,
				out Expression<Func<ShortMessageAttachment, bool>> pred, out Func<ShortMessageAttachment, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode ret = null;
				if (lastItem == null) return null;
				// Asks the generator for the filter text that selects items after lastItem in the
				// current sort; failure returns null with suc false.
				string filterExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
				if (!suc) return null;
				// The key combines the item's DistinctString with the filter text, so a new last
				// item or a different sort misses the cache.
				string key = lastItem.DistinctString + "_(" + filterExpr + ")";
				ArrayList al = null;
				// The lock's body is the whole if/else below, so lookup, build and store happen as
				// one step.
				lock (SeqFilters)
				if (!SeqFilters.TryGetValue(key, out al) || (al[2] as ParameterExpression) != d)
				{
					IExpressionNode npexpr = CreateParser();
					IExpressionNode ocexpr = this.ParseBlock(npexpr, filterExpr);
					// Like GetRepoQuery, the parse must end on the fresh root; otherwise the
					// paging text is treated as a failure.
					if (ocexpr != null && npexpr == ocexpr)
					{
						// lastItem is embedded as a constant, so the predicate compares each d
						// with that item's values.
						ConstantExpression expr1 = Expression.Constant(lastItem);
						string codestr;
						Expression expr = ocexpr.Output(d, expr1, false, out codestr);
						pred = Expression.Lambda<Func<ShortMessageAttachment, bool>>(expr, d);
						pred0 = pred.Compile();
						if (al == null)
						{
							al = new ArrayList();
							al.Add(pred);
							al.Add(pred0);
							al.Add(d);
							al.Add(npexpr);
							// Clearing first keeps the cache to the single newest paging
							// predicate.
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
					pred = al[0] as Expression<Func<ShortMessageAttachment, bool>>;
					pred0 = al[1] as Func<ShortMessageAttachment, bool>;
					ret = al[3] as IExpressionNode;
				}
				return ret;
			}

			/// <summary>
			/// Produces code text naming a property of the last item, used when building the paging
			/// filter. Example: Path "P." and Name "DataLink" give "lastItem.P.DataLink". For the
			/// three nullable properties, a null value on the current item returns the literal
			/// "null" with expr=false. An unknown name returns "" with suc=false. This overload
			/// does not change steps.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// Reads the current item through the full Path, so the null checks below look at
				// the item that Path reaches.
				var currItem = GetItem(item, false);
				switch (Name)
				{
					case "ID":
						term = true;
						return "lastItem." + Path + "ID";
					case "DataLastModified":
						term = true;
						if (currItem.DataLastModified == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem." + Path + "DataLastModified";
					case "DataLink":
						term = true;
						if (currItem.DataLink == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem." + Path + "DataLink";
					case "DataMimeType":
						term = true;
						if (currItem.DataMimeType == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem." + Path + "DataMimeType";
					case "MessageID":
						term = true;
						return "lastItem." + Path + "MessageID";
				}
				suc = false;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}

			/// <summary>
			/// Like the name-based overload, but chooses the property from Node.Name. With Prefix
			/// false the "lastItem." part is left out, giving a path relative to the lambda
			/// parameter. When the previous node is an entity access, only the last Path segment is
			/// followed to find the item.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				var currItem = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				string pre = Prefix ? "lastItem." : "";
				switch (Node.Name)
				{
					case "ID":
						term = true;
						return pre + Path + "ID";
					case "DataLastModified":
						term = true;
						if (currItem.DataLastModified == null)
						{
							expr = false;
							return "null";
						}
						return pre + Path + "DataLastModified";
					case "DataLink":
						term = true;
						if (currItem.DataLink == null)
						{
							expr = false;
							return "null";
						}
						return pre + Path + "DataLink";
					case "DataMimeType":
						term = true;
						if (currItem.DataMimeType == null)
						{
							expr = false;
							return "null";
						}
						return pre + Path + "DataMimeType";
					case "MessageID":
						term = true;
						return pre + Path + "MessageID";
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// Follows Path, a dot-separated list of property names, by reflection from item. With
			/// last=true only the final segment is read.
			/// </summary>
			protected ShortMessageAttachment GetItem(object item, bool last)
			{
				// An empty or blank Path means item itself is the entity.
				if (Path.Trim() == "")
					return item as ShortMessageAttachment;
				// Path ends with a dot, so the trim avoids an empty last name. Example: "A.B."
				// gives ["A","B"]; last=false reads item.A.B, last=true reads item.B directly. A
				// result that is not a ShortMessageAttachment comes back as null.
				var names = Path.TrimEnd('.').Split('.');
				object ret = item;
				if (last)
					ret = ret.GetType().GetProperty(names[names.Length - 1]).GetValue(ret, null);
				else
				{
					for (int i = 0; i < names.Length; i++)
						ret = ret.GetType().GetProperty(names[i]).GetValue(ret, null);
				}
				return ret as ShortMessageAttachment;
			}

			/// <summary>
			/// Names of the key sorts that FinishQuery appends as tie-breakers; each QueryFrom*
			/// constructor sets them.
			/// </summary>
			protected string[] _keys = null;
			/// <summary>
			/// Parameter reused when there is no filter, so repeated FinishQuery calls pass the
			/// same parameter and can hit the SeqFilters cache.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			/// <summary>
			/// The current filter as an expression (for IQueryable sources) and as a compiled
			/// delegate (for in-memory sources); InitQuery sets both.
			/// </summary>
			protected Expression<Func<ShortMessageAttachment, bool>> _currFilter = null;
			protected Func<ShortMessageAttachment, bool> _currFilter0 = null;
			/// <summary>
			/// Code text of the current filter; NextFilters reads it to show the finished
			/// expression.
			/// </summary>
			public string FilterExprCode = "";

			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}

			/// <summary>
			/// Sets this instance's filter fields, from the cache when possible. refresh=true
			/// always rebuilds and overwrites the cached entry. A null pexpr caches null filters
			/// under the shared null key.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				ArrayList exprl;
				IExpressionNode key = pexpr == null ? _nullExprKey : pexpr;
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(key, out exprl))
				{
					exprl = new ArrayList();
					if (pexpr != null)
					{
						ParameterExpression pfrom = Expression.Parameter(typeof(ShortMessageAttachment), "d");
						// A new parameter named "d" is made for each build; FinishQuery later
						// takes it from _currFilter.Parameters[0] so the paging predicate can
						// share it.
						Expression cac = pexpr.Output(pfrom, out FilterExprCode);
						_currFilter = Expression.Lambda<Func<ShortMessageAttachment, bool>>(cac, pfrom);
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						// FinishQuery then applies only the paging predicate. FilterExprCode is
						// not reset in this branch, so the entry stores whatever text this
						// instance held.
						_currFilter = null;
						_currFilter0 = null;
					}
					exprl.Add(_currFilter);
					exprl.Add(FilterExprCode);
					exprl.Add(_currFilter0);
					Predicates[key] = exprl;
				}
				else
				{
					// A cache hit copies the three cached values, by position, into this
					// instance's fields.
					_currFilter = exprl[0] as Expression<Func<ShortMessageAttachment, bool>>;
					FilterExprCode = exprl[1] as string;
					_currFilter0 = exprl[2] as Func<ShortMessageAttachment, bool>;
				}
			}

			/// <summary>
			/// Applies the chosen ThenBy chain and the tie-break keys to the ordered source, then the
			/// paging predicate ANDed with the current filter. Returns null with suc false on failure.
			/// </summary>
			protected IEnumerable<ShortMessageAttachment> FinishQuery(CallContext cntx, IEnumerable<ShortMessageAttachment> ret, ShortMessageAttachment lastItem, out bool suc)
			{
				suc = true;
				// Applies the user's ThenBy chain after the provider's first ordering; each node's
				// UpdateQuery appends its key and then goes on to its own CurrThenBy.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if (!suc) return null;
				}
				// Adds each key column not already in the chosen chain. Example: a sort of
				// "DataLink desc" has keys {"ID"}; ID is not on the forward path, so it is added
				// with DataLink's direction, giving ThenByDescending(ID). Entity-access nodes and
				// nodes under one are skipped.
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
							// The key copies the lead's direction and receives Sorter.Ascending
							// explicitly, so it follows the same direction as the main column.
							nd.CurrDir = Sorter.CurrDir;
							SortNode cnd;
							nd.Node.Append(ref ret, Sorter.Ascending, out cnd, out suc);
							if (!suc) return null;
						}
					}
				}
				Expression<Func<ShortMessageAttachment, bool>> pred = null;
				Func<ShortMessageAttachment, bool> pred0 = null;
				Func<ShortMessageAttachment, bool> pred1 = null;
				ParameterExpression pfrom;
				// The paging predicate is built on the filter's own parameter, so the two bodies
				// can be ANDed into one lambda below.
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(ShortMessageAttachment), "d");
					pfrom = curr_lambda_para;
				}
				// With no lastItem (first page), pred and pred0 stay null and suc stays true.
				GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;
				if (_currFilter != null)
				{
					if (pred != null)
					{
						// Both are present. The expression form ANDs the two bodies for IQueryable
						// sources. pred1 ANDs the two compiled delegates for in-memory use,
						// because pred0 alone holds only the paging test.
						pred = Expression.Lambda<Func<ShortMessageAttachment, bool>>(Expression.AndAlso(pred.Body, _currFilter.Body), pfrom);
						var seq0 = pred0;
						pred1 = (d => seq0(d) && _currFilter0(d));
					}
					else
					{
						// No paging predicate, so the filter alone is applied.
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if (pred != null)
				{
					// IQueryable sources get the expression so the query provider can translate
					// it. In-memory sources get pred1 when both parts exist, otherwise pred0,
					// which is then either the filter or the paging test. With neither, the
					// ordered sequence is returned unfiltered.
					if (ret is IQueryable<ShortMessageAttachment>)
						ret = (ret as IQueryable<ShortMessageAttachment>).Where(pred);
					else ret = ret.Where(pred1 != null ? pred1 : pred0);
				}
				return ret;
			}
		}

		#region Providers
		/// <summary>
		/// Orders by ID. GetSortOptions gives it an empty key list, so FinishQuery adds no
		/// tie-breaker after it.
		/// </summary>
		public class QueryFromID : QueryProvider
		{
			public QueryFromID(string[] keys) { _keys = keys; }
			/// <summary>
			/// CreateCopy shares the keys array and the lambda parameter p with the original.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				QueryFromID ret = new QueryFromID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc)
			{
				IEnumerable<ShortMessageAttachment> ret;
				// Sorter.Ascending chooses the direction of the first ordering; FinishQuery adds
				// the rest.
				if (Sorter.Ascending)
				{
					// The IQueryable branch keeps the ordering as an expression tree; other
					// sequences are ordered in memory.
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderBy(d => d.ID);
					else ret = Source.OrderBy(d => d.ID);
				}
				else
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderByDescending(d => d.ID);
					else ret = Source.OrderByDescending(d => d.ID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Orders by the nullable DataLastModified, with ID as the tie-breaker key.
		/// </summary>
		public class QueryFromDataLastModified : QueryProvider
		{
			public QueryFromDataLastModified(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromDataLastModified ret = new QueryFromDataLastModified(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc)
			{
				IEnumerable<ShortMessageAttachment> ret;
				// Same pattern as QueryFromID: direction from Sorter.Ascending, expression tree
				// for IQueryable sources, delegates otherwise.
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderBy(d => d.DataLastModified);
					else ret = Source.OrderBy(d => d.DataLastModified);
				}
				else
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderByDescending(d => d.DataLastModified);
					else ret = Source.OrderByDescending(d => d.DataLastModified);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Orders by DataLink, with ID as the tie-breaker key.
		/// </summary>
		public class QueryFromDataLink : QueryProvider
		{
			public QueryFromDataLink(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromDataLink ret = new QueryFromDataLink(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc)
			{
				IEnumerable<ShortMessageAttachment> ret;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderBy(d => d.DataLink);
					else ret = Source.OrderBy(d => d.DataLink);
				}
				else
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderByDescending(d => d.DataLink);
					else ret = Source.OrderByDescending(d => d.DataLink);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Orders by DataMimeType, with ID as the tie-breaker key.
		/// </summary>
		public class QueryFromDataMimeType : QueryProvider
		{
			public QueryFromDataMimeType(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromDataMimeType ret = new QueryFromDataMimeType(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc)
			{
				IEnumerable<ShortMessageAttachment> ret;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderBy(d => d.DataMimeType);
					else ret = Source.OrderBy(d => d.DataMimeType);
				}
				else
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderByDescending(d => d.DataMimeType);
					else ret = Source.OrderByDescending(d => d.DataMimeType);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		/// <summary>
		/// Orders by MessageID, with ID as the tie-breaker key.
		/// </summary>
		public class QueryFromMessageID : QueryProvider
		{
			public QueryFromMessageID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromMessageID ret = new QueryFromMessageID(this._keys);
				ret.p = p;
				return ret;
			}

			public override IEnumerable<ShortMessageAttachment> GenQuery(CallContext cntx, ShortMessageAttachment lastItem, out bool suc)
			{
				IEnumerable<ShortMessageAttachment> ret;
				if (Sorter.Ascending)
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderBy(d => d.MessageID);
					else ret = Source.OrderBy(d => d.MessageID);
				}
				else
				{
					if (Source is IQueryable<ShortMessageAttachment>)
						ret = (Source as IQueryable<ShortMessageAttachment>).OrderByDescending(d => d.MessageID);
					else ret = Source.OrderByDescending(d => d.MessageID);
				}
				return FinishQuery(cntx, ret, lastItem, out suc);
			}
		}

		#endregion

		#region SortNodes
		/// <summary>
		/// Sort node for ID. It appends one ordering key to LINQ or SQL and lists the other four
		/// properties as the columns that may follow it.
		/// </summary>
		public class IDSort : SortNode
		{
			public IDSort() { }
			/// <summary>
			/// The flags set IsNullable, IsNullWrapped and IsItemNamed; the four-argument form
			/// below also sets IsBool.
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

			public override SortNode CreateNode()
			{
				return new IDSort();
			}

			public override string Name
			{
				get { return "ID"; }
			}

			public override string Property
			{
				get { return "ID"; }
			}

			/// <summary>
			/// Always null and ignores assignment; the chain goes on through CurrThenBy instead.
			/// </summary>
			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Adds this key and then recurses into the selected next node, so a whole chain is
			/// applied by calling this once on its first node. It stops when a step fails.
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

			/// <summary>
			/// Reuses the provider's parameter when there is one so every key shares it. The key is
			/// read from Provider.Accessor when set, otherwise from the parameter itself.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
				Expression cac = Provider.Accessor == null ? (Expression)p : Provider.Accessor;
				Order(p, cac, ref Enum, Asc, out next, out Suc);
			}

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Stores p on the provider so later appends through the shorter overloads reuse
				// it.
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
				// Builds d => cac.ID, compiled once for the in-memory branches.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
				// IOrderedQueryable is tested before IQueryable because it is also an IQueryable;
				// testing in the other order would restart the ordering and drop earlier keys. The
				// same holds for IOrderedEnumerable.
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
				// Appends one ORDER BY term, with a leading ", " only when earlier terms exist.
				// Without a join path the column is qualified by the mapped schema and the table,
				// quoted with the specs' quote strings; otherwise it follows CurrentPath. The
				// direction comes from the node's own Ascending.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageAttachments" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// ThenBy choices are the other four properties, so no column can follow itself
				// directly.
				var mlst = new List<SortNode>(new SortNode[] {
					new DataLastModifiedSort(true, true, false, false),
					new DataLinkSort(true, false, false, false),
					new DataMimeTypeSort(true, false, false, false),
					new MessageIDSort(false, false, false, false) });
				// In a nested chain the children are marked as not top-level, and the first
				// CurrTableSortBase among the previous node's ThenBys is added, letting the chain
				// return to the root table.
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
		/// Sort node for the nullable DataLastModified; the rest follows the same pattern as
		/// IDSort.
		/// </summary>
		public class DataLastModifiedSort : SortNode
		{
			public DataLastModifiedSort() { }
			public DataLastModifiedSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public DataLastModifiedSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new DataLastModifiedSort();
			}

			public override string Name
			{
				get { return "DataLastModified"; }
			}

			public override string Property
			{
				get { return "DataLastModified"; }
			}

			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this key, then continues with the selected next node if the step succeeded.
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
				// Same parameter and accessor choice as IDSort.Append.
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
				// The key selector type is DateTime?, matching the nullable property, so the
				// lambda casts to Func<T, DateTime?>.
				Expression<Func<T, DateTime?>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "DataLastModified"), p) as Expression<Func<T, DateTime?>>;
				Func<T, DateTime?> KeySelector = KeySelectorExpr.Compile();
				// Ordered sources get ThenBy, unordered ones OrderBy, with the same test order as
				// IDSort.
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
				// Same ORDER BY term as IDSort, for the DataLastModified column.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageAttachments" + rspecs._erq + "." + rspecs._elq + "DataLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "DataLastModified" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// The other four properties are offered next, with the same nested-chain rule as
				// IDSort.
				var mlst = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new DataLinkSort(true, false, false, false),
					new DataMimeTypeSort(true, false, false, false),
					new MessageIDSort(false, false, false, false) });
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
		/// Sort node for DataLink; same pattern as IDSort with a string key.
		/// </summary>
		public class DataLinkSort : SortNode
		{
			public DataLinkSort() { }
			public DataLinkSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public DataLinkSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new DataLinkSort();
			}

			public override string Name
			{
				get { return "DataLink"; }
			}

			public override string Property
			{
				get { return "DataLink"; }
			}

			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this key, then continues with the selected next node if the step succeeded.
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
				// Builds d => cac.DataLink as a string key.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "DataLink"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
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
				// Same ORDER BY term as IDSort, for the DataLink column.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageAttachments" + rspecs._erq + "." + rspecs._elq + "DataLink" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "DataLink" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// The other four properties are offered next, with the same nested-chain rule as
				// IDSort.
				var mlst = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new DataLastModifiedSort(true, true, false, false),
					new DataMimeTypeSort(true, false, false, false),
					new MessageIDSort(false, false, false, false) });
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
		/// Sort node for DataMimeType; same pattern as IDSort with a string key.
		/// </summary>
		public class DataMimeTypeSort : SortNode
		{
			public DataMimeTypeSort() { }
			public DataMimeTypeSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public DataMimeTypeSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new DataMimeTypeSort();
			}

			public override string Name
			{
				get { return "DataMimeType"; }
			}

			public override string Property
			{
				get { return "DataMimeType"; }
			}

			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this key, then continues with the selected next node if the step succeeded.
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
				// Builds d => cac.DataMimeType as a string key.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "DataMimeType"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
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
				// Same ORDER BY term as IDSort, for the DataMimeType column.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageAttachments" + rspecs._erq + "." + rspecs._elq + "DataMimeType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "DataMimeType" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// The other four properties are offered next, with the same nested-chain rule as
				// IDSort.
				var mlst = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new DataLastModifiedSort(true, true, false, false),
					new DataLinkSort(true, false, false, false),
					new MessageIDSort(false, false, false, false) });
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
		/// Sort node for MessageID; same pattern as IDSort with a string key.
		/// </summary>
		public class MessageIDSort : SortNode
		{
			public MessageIDSort() { }
			public MessageIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public MessageIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new MessageIDSort();
			}

			public override string Name
			{
				get { return "MessageID"; }
			}

			public override string Property
			{
				get { return "MessageID"; }
			}

			public override SortNode Next
			{
				get { return null; }
				set { }
			}

			/// <summary>
			/// Appends this key, then continues with the selected next node if the step succeeded.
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
				// Builds d => cac.MessageID as a string key.
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda(Expression.PropertyOrField(cac, "MessageID"), p) as Expression<Func<T, string>>;
				Func<T, string> KeySelector = KeySelectorExpr.Compile();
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
				// Same ORDER BY term as IDSort, for the MessageID column.
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageAttachments" + rspecs._erq + "." + rspecs._elq + "MessageID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "MessageID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			protected override void loadOptions()
			{
				// The other four properties are offered next, with the same nested-chain rule as
				// IDSort.
				var mlst = new List<SortNode>(new SortNode[] {
					new IDSort(false, false, false, false),
					new DataLastModifiedSort(true, true, false, false),
					new DataLinkSort(true, false, false, false),
					new DataMimeTypeSort(true, false, false, false) });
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
				get { return "ShortMessageAttachmentSetDS"; }
			}

			SortNode _next = null;
			/// <summary>
			/// Marked as an entity access, so NextSorters offers what follows it without a
			/// direction and FinishQuery skips key tie-breakers under it.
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
			/// Unlike the property nodes, Next is stored here and is the node the append goes on
			/// to.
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

			/// <summary>
			/// Append can report a null next node when Next is unset, so that is checked before
			/// recursing.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				if (ntk != null && ntk.CurrThenBy != null && Suc)
					ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				// Without Next, nothing is appended and the call still succeeds.
				Suc = true;
				next = null;
				if (Next != null)
				{
					// Next gets this node's parameter, and its Accessor is cleared so it reads its
					// property from the parameter itself and not from a nested path.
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
					// Same as the overload above, except the given parameter p is passed on; the
					// given accessor cac is not used.
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// Resets the join reference and path, so the next node writes its column in the
				// unjoined, table-qualified form.
				joins.CurrentRef = null;
				sqlexpr.CurrentPath = "";
				sqlexpr.PathAppended = false;
			}

			/// <summary>
			/// Adds no ThenBy options of its own here.
			/// </summary>
			protected override void loadOptions()
			{
			}
		}

		#endregion
	}
}
