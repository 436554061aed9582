/*
 * Builds and runs sorted, filtered queries over ShortMessageType entities for a repository, both
 * as LINQ queries and as SQL text. A query expression is a list of sort tokens and a list of
 * filter tokens. _buildSorter walks the sort tokens through a tree of SortToken options: ID,
 * TypeName and TypeLabel, plus CurrentTable when back-tracking is on. The filter text is parsed
 * into an expression node and compiled by a QueryProvider, which keeps compiled predicates in
 * static caches shared by every instance. NextSorters and NextFilters offer the tokens that may
 * come next while a query is being typed. Each provider's GenQuery orders Source by its column,
 * appends the chosen then-by columns and tie-break keys, and applies the filter plus a
 * continuation predicate built from the last item of the previous page.
 */
using System;
using GarreLix.RDB.Data.MembershipPlus;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Reflection;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Abstract repository base for ShortMessageType. The static members parse and suggest query
	/// tokens, and the abstract Repo* members are left to the storage-specific subclass.
	/// </summary>
	public abstract class ShortMessageTypeRepoBase : IJointSet
	{
		MembershipPlusRepoBase asl;

		public MembershipPlusRepoBase RDBContext
		{
			get
			{
				return asl;
			}
			set
			{
				asl = value;
			}
		}


		/// <summary>
		/// Turns a query expression into the sort token that drives a query, with its provider's
		/// filter compiled. A null qexpr falls back to the ID sort option. set must not be null,
		/// because its SetFilter is always read.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr, ShortMessageTypeSet set)
		{
			SortToken tk;
			if (qexpr == null)
			{
				var tks = GetSortOptions(false);
				// Without BackTracking, GetSortOptions holds just one option whose name is "ID",
				// so SingleOrDefault finds it.
				tk = tks.Where(d => d.Name == "ID").SingleOrDefault();
			}
			else BuildSorter(qexpr.OrderTks, out tk);

			IExpressionNode pexpr = new ShortMessageTypeFilter();
			string fstr = "";
			// Filter token names are joined by single spaces, so tokens TypeName, ==, "a" give the
			// text TypeName == "a".
			if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach (QToken qtk in qexpr.FilterTks)
					fstr += (fstr == "" ? "" : " ") + qtk.TkName;
			}
			// The set's own filter is ANDed with the user's filter. For example, user text A plus
			// set filter B becomes "( A ) && ( B )". An empty user filter uses B alone.
			if (!string.IsNullOrEmpty(set.SetFilter))
			{
				if (string.IsNullOrEmpty(fstr)) fstr = set.SetFilter;
				else fstr = "( " + fstr + " ) && ( " + set.SetFilter + " )";
			}
			if (fstr != "")
			{
				// ParseBlock has to come back with the root node it was given, since that shows
				// the whole text parsed as one expression. Any other result is treated as a syntax
				// error before InitQuery compiles pexpr.
				var expr = (tk.Provider as QueryProvider).ParseBlock(pexpr, fstr);
				if (expr != pexpr) throw new Exception("filter expression error");

				(tk.Provider as QueryProvider).InitQuery(pexpr);
			}
			return tk;
		}

		/// <summary>
		/// Builds a fresh list of top-level sort options on each call. Without BackTracking it
		/// holds three entries: ID, TypeName and TypeLabel. With BackTracking a fourth entry,
		/// CurrentTable, is added after them.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			List<SortToken> Options = new List<SortToken>();
			List<SortToken> mlst = new List<SortToken>();
			SortToken tk;
			// This index-0 ID token goes only into mlst, the key list handed to the CurrentTable
			// provider. It is never offered as an option.
			tk = new SortToken(new QueryFromID(new string[] { }),
				new IDSort(false, false, false), 0);
			mlst.Add(tk);
			tk = new SortToken(new QueryFromID(new string[] { }),
				new IDSort(false, false, false), 1);
			Options.Add(tk);
			mlst.Add(tk);
			// TypeName and TypeLabel get "ID" as their key list, so their providers break ties on
			// ID. The ID option's key list is empty.
			tk = new SortToken(new QueryFromTypeName(new string[] { "ID" }),
				new TypeNameSort(false, false, false), 2);
			Options.Add(tk);
			tk = new SortToken(new QueryFromTypeLabel(new string[] { "ID" }),
				new TypeLabelSort(true, false, false), 3);
			Options.Add(tk);
			// The CurrentTable option gets both ID tokens from mlst as its keys.
			if(BackTracking)
				Options.Add(new SortToken(new CurrentTableQueryProvider(mlst.ToArray()),
					new CurrTableSort(), 4));
			return Options;
		}

		/// <summary>
		/// Removes comma tokens in place. The loop runs once per original element, and j moves
		/// forward only past kept items. For example, TypeName , desc becomes TypeName desc.
		/// </summary>
		static void trimOrderExpr(List<QToken> l)
		{
			for (int i = l.Count, j = 0, c = 0; c < i; c++)
			{
				if (l[j].TkName.Trim() == ",") l.RemoveAt(j);
				else j++;
			}
		}

		public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
		{
			bool IsDir;
			return _buildSorter(sorters, out IsDir, out lead);
		}

		/// <summary>
		/// Walks the tokens left to right. The first token must name a top-level option. Each later
		/// token either sets the current node's direction or steps into one of its then-bys. It
		/// returns the last node reached, with lead set to the first one. IsDir tells whether the
		/// last token was a direction. An empty list returns null for both. The list is changed in
		/// place, because commas are removed.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters, out bool IsDir, out SortToken lead)
		{
			lead = null;
			SortToken Sorter = null;
			trimOrderExpr(sorters);
			int i1 = 0;
			IsDir = false;
			while (i1 < sorters.Count)
			{
				if (i1 == 0)
				{
					var tks = GetSortOptions(false);
					// An unknown first name throws. Two options with the same name would make
					// SingleOrDefault throw too.
					Sorter = tks.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
					if (Sorter == null) throw new Exception("sort syntax error");
					lead = Sorter;
				}
				else
				{
					// asc and desc are matched without regard to case. Directions[0] is taken for
					// asc and Directions[1] for desc, and the node stays current. For example,
					// TypeName desc sets TypeName's direction to Directions[1].
					if (sorters[i1].TkName.ToLower() == "asc" ||
						sorters[i1].TkName.ToLower() == "desc")
					{
						Sorter.CurrDir = sorters[i1].TkName.ToLower() == "asc" ?
							Sorter.Directions[0] : Sorter.Directions[1];
						IsDir = true;
					}
					else
					{
						// A name other than a direction must be one of the current node's
						// then-bys. For example, TypeName desc ID ends on TypeName's ID then-by,
						// with IsDir false.
						Sorter = Sorter.ThenBys.Where(d => d.Name == sorters[i1].TkName).SingleOrDefault();
						if (Sorter == null) throw new Exception("sort syntax error");
						IsDir = false;
					}
				}
				i1++;
			}
			// Only the final node is flagged as selected.
			if (Sorter != null) Sorter.IsNodeSelected = true;
			return Sorter;
		}

		/// <summary>
		/// Gives the tokens that may follow the sort tokens typed so far. With no sorter yet, that
		/// is the top-level options. After a direction, or after an entity-access node, it is the
		/// current node's then-bys. After a plain column name it is asc or desc.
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
				IsEntityAccess = Sorter.IsEntityAccess;
			}
			List<QToken> qtkl = new List<QToken>();
			TokenOptions ret = new TokenOptions();
			ret.Hint = "";
			ret.CanBeClosed = false;
			ret.Options = new List<QToken>();
			// The expression can be closed only after a lead exists and the last token was a
			// direction or an entity-access node. A column name alone, still waiting for asc or
			// desc, leaves CanBeClosed false.
			if (Sorter == null || IsDir || Sorter.IsEntityAccess)
			{
				foreach (var op in sortops)
				{
					// When the current node is an entity-access node, current-table choices are
					// left out. Where one is listed, it is shown as "this" and not by its label.
					if (IsEntityAccess && op.Node is CurrTableSortBase) continue;
					QToken tk = new QToken();
					tk.TkName = op.Name;
					if (op.Node is CurrTableSortBase) tk.DisplayAs = "this";
					else tk.DisplayAs = op.DisplayLabel;
					tk.IsEntityAccess = op.IsEntityAccess;
					ret.Options.Add(tk);
				}
				if (lead != null)
				{
					ret.CurrentExpr = lead.SortExprCode;
					ret.CanBeClosed = true;
				}
			}
			else
			{
				// Both direction choices are flagged IsExternal, and their display text comes from
				// the string resources.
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
		/// Gives the completions for the filter text. The tokens already accepted are joined and
		/// parsed, and tkstr, the partial text after them, is matched against what may come next.
		/// qexpr.OrderTks must name a sort option, because that option's provider does the parsing.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
		{
			SortToken tk;
			BuildSorter(qexpr.OrderTks, out tk);
			IExpressionNode pexpr = new ShortMessageTypeFilter();
			string fstr = "";
			QToken pstk = null;
			foreach (var qtk in qexpr.FilterTks)
			{
				QToken tk0 = qtk;
				fstr += (fstr == "" ? "" : " ") + tk0.TkName;
				// pstk ends up as the last filter token, or null when there are none. It decides
				// below whether a closing bracket is offered.
				pstk = tk0;
			}
			// ocexpr is the node where parsing stopped. It is the root pexpr only when the text so
			// far forms one whole expression.
			IExpressionNode ocexpr = tk.Provider.ParseBlock(pexpr, fstr);
			List<TextToken> tl;
			string ltext;
			// An unparsable prefix, or a tkstr that fits none of the allowed next tokens, throws.
			// ltext becomes the hint.
			if (ocexpr == null || !ocexpr.MatchOps(0, tkstr.TrimStart(), out tl, out ltext))
				throw new Exception("syntax error");
			TokenOptions oret = new TokenOptions();
			oret.Hint = ltext;
			// The filter can be closed only when parsing ended at the root and the root filter
			// reports itself completed.
			oret.CanBeClosed = ocexpr == pexpr && ocexpr is FilterExpr && (ocexpr as FilterExpr).IsCompleted;
			if (oret.CanBeClosed && qexpr.FilterTks.Count > 0)
			{
				QueryProvider qp = tk.Provider as QueryProvider;
				// Compiles again with refresh set, so the cached predicate for this node is
				// replaced and FilterExprCode matches the current text.
				qp.InitQuery(ocexpr, true);
				oret.CurrentExpr = qp.FilterExprCode;
			}
			oret.Options = new List<QToken>();
			foreach (TextToken tk0 in tl)
			{
				QToken otk = new QToken(){TkType = tk0.TokenType.ToString(), TkName = tk0.Token_, DisplayAs = tk0.Token_};
				oret.Options.Add(otk);
			}

			// With no token choices left the user is typing a value. QuoteVal is set when the hint
			// is the string-value hint.
			if (oret.Options.Count == 0)
				oret.QuoteVal = ltext == StringResources.StrValHint;
			else if (ocexpr is FilterExpr && pstk != null && pstk.TkName != "(")
			{
				// Walks up the parents to the nearest group. If one is found, a single ")" is
				// offered, but not right after an opening "(".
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
		/// Storage operations left to the concrete repository. Queries take the SortToken built by
		/// GetRepoQuery, and paging methods take the previous page's last item, which continues the
		/// order.
		/// </summary>
		public abstract string NextJoin(string membname, string psetid);

		public abstract bool RepoDoesExist(CallContext cntx);

		public abstract ShortMessageTypeUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessageType entity);

		public abstract void RepoRemove(CallContext cntx, ShortMessageType entity);

		public abstract ShortMessageType RepoLookupByKey(CallContext cntx, int _ID);

		public abstract ShortMessageType RepoLoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		public abstract List<ShortMessageType> RepoLookupByNature(CallContext cntx, int _ID);

		public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, ShortMessageType entity, SortToken queryptr);

		public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, ShortMessageType entity, SortToken queryptr);

		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

		public abstract IEnumerable<ShortMessageType> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract IEnumerable<ShortMessageType> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);

		public abstract ShortMessageTypePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageType prevlast, int? maxblocks = null);

		public abstract IEnumerable<ShortMessageType> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessageType prevlast);

		/// <summary>
		/// Ties the generated providers to the ShortMessageType set. The set and its parent set
		/// both report the same id.
		/// </summary>
		public abstract class QueryProviderBase : QueryGenerator
		{
			public override string SetTypeID
			{
				get
				{
					return "ShortMessageTypeSetDS";
				}
			}

			public override string ParentSetTypeID
			{
				get
				{
					return "ShortMessageTypeSetDS";
				}
			}
		}

		/// <summary>
		/// Provider for the CurrentTable back-tracking option. It filters nothing and passes
		/// property lookups on to the chosen then-by.
		/// </summary>
		public class CurrentTableQueryProvider : QueryGenerator
		{
			public override string SetTypeID
			{
				get
				{
					return "ShortMessageTypeSetDS";
				}
			}

			public override string ParentSetTypeID
			{
				get
				{
					return "ShortMessageTypeSetDS";
				}
			}

			/// <summary>
			/// A null parser means this provider offers no filter syntax.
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

			public override QueryGenerator CreateCopy()
			{
				CurrentTableQueryProvider ret =
					new CurrentTableQueryProvider(_keys);
				// The copy shares the same key array and carries over the parameter p.
				ret.p = p;
				return ret;
			}

			/// <summary>
			/// A lookup by name yields empty text that counts as a successful expression, and it
			/// still counts one step.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				suc = true;
				expr = true;
				steps++;
				return "";
			}

			/// <summary>
			/// Counts one step for itself, then asks the provider of the selected then-by.
			/// Node.CurrThenBy must be set.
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
		/// Base for the column providers. It compiles filter expressions into predicates over
		/// Source and builds the continuation predicate used for paging. Its static caches are
		/// shared across all instances and guarded by locks.
		/// </summary>
		public abstract class QueryProvider : QueryProviderBase
		{
			public QueryProvider() { }

			IEnumerable<ShortMessageType> aso;
			public IEnumerable<ShortMessageType> Source
			{
				get
				{
					return aso;
				}
				set
				{
					aso = value;
				}
			}

			/// <summary>
			/// Hard-wired to true.
			/// </summary>
			public bool IsMainList
			{
				get
				{
					return true;
				}
			}

			public abstract IEnumerable<ShortMessageType> GenQuery(CallContext cntx, ShortMessageType lastItem, out bool suc);

			/// <summary>
			/// Dictionary keys cannot be null, so this fixed node stands in as the Predicates key
			/// when a query has no filter.
			/// </summary>
			static IExpressionNode _nullExprKey = new ShortMessageTypeFilter();

			/// <summary>
			/// Compiled filters keyed by their filter node. Each entry holds the lambda at [0], its
			/// code text at [1] and the compiled delegate at [2].
			/// </summary>
			protected static System.Collections.Generic.Dictionary<IExpressionNode, ArrayList> Predicates =
				new System.Collections.Generic.Dictionary<IExpressionNode, ArrayList>();
			/// <summary>
			/// Continuation predicates keyed by the last item's ID and filter text. Each entry
			/// holds the lambda, the delegate, the lambda parameter and the parsed node, in that
			/// order. Because the dictionary is cleared before each add, it holds at most one
			/// entry.
			/// </summary>
			protected static System.Collections.Generic.Dictionary<string, ArrayList> SeqFilters =
				new System.Collections.Generic.Dictionary<string, ArrayList>();

			public override IExpressionNode CreateParser()
			{
				return new ShortMessageTypeFilter();
			}

			/// <summary>
			/// Builds the predicate that keeps only the rows sorting after lastItem. It parses the
			/// filter text from GetSeqFilterExpression and binds lastItem as a constant. It returns
			/// the parsed node, or null with no predicates when lastItem is null, which means the
			/// first page. suc is false when the text cannot be obtained or parsed.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, ShortMessageType lastItem, string[] Keys, ParameterExpression d,
				out Expression<Func<ShortMessageType, bool>> pred, out Func<ShortMessageType, bool> pred0, out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode ret = null;
				if (lastItem != null)
				{
					string filterExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
					if (!suc) return null;
					// For example, a last item with ID 42 and filter text T gives the key
					// "42_(T)". A different item or text misses the cache.
					string key = lastItem.ID + "_(" + filterExpr + ")";
					ArrayList al = null;
					// The lock covers the whole if/else below. A cached entry is reused only if it
					// was built on the same parameter d, because callers join its body with other
					// expressions on d. A body built on another parameter could not be combined.
					lock (SeqFilters)
					if (!SeqFilters.TryGetValue(key, out al) ||
						(al[2] as ParameterExpression) != d)
					{
						IExpressionNode npexpr = CreateParser();
						IExpressionNode ocexpr = this.ParseBlock(npexpr, filterExpr);
						// The parse must end at the root node, as in GetRepoQuery. Anything else
						// sets suc false.
						if (ocexpr != null && npexpr == ocexpr)
						{
							// lastItem enters the tree as a constant, so the cached predicate
							// belongs to that item alone. This is why the item's ID is part of the
							// key.
							ConstantExpression expr1 = Expression.Constant(lastItem);
							string codestr;
							Expression expr = ocexpr.Output(d, expr1, false, out codestr);
							pred = Expression.Lambda<Func<ShortMessageType, bool>>(expr, d);
							pred0 = pred.Compile();
							if (al == null)
							{
								al = new ArrayList();
								al.Add(pred);
								al.Add(pred0);
								al.Add(d);
								al.Add(npexpr);
								// Clearing first keeps only the newest continuation predicate, so
								// the cache does not grow page after page.
								SeqFilters.Clear();
								SeqFilters.Add(key, al);
							}
							else
							{
								// An entry found under the same key but with a different parameter
								// is overwritten in place.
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
						// Cache hit: the stored lambda, delegate and node are returned without
						// parsing again.
						pred = al[0] as Expression<Func<ShortMessageType, bool>>;
						pred0 = (al[1] as Func<ShortMessageType, bool>);
						ret = (al[3] as IExpressionNode);
					}
					return ret;
				}
				else return null;
			}

			/// <summary>
			/// Maps a property name to code text that reads it from lastItem through Path. For
			/// example, TypeName with an empty Path gives "lastItem.TypeName". An unknown name
			/// returns "" with suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				var currItem = GetItem(item, false);
				switch(Name)
				{
					case "ID":
						term = true;
						return "lastItem." + Path + "ID";
					case "TypeName":
						term = true;
						return "lastItem." + Path + "TypeName";
					case "TypeLabel":
						term = true;
						// A null TypeLabel on the resolved item yields the literal "null" and sets
						// expr false, so callers can tell it is a literal.
						if (currItem.TypeLabel == null)
						{
							expr = false;
							return "null";
						}
						else return "lastItem." + Path + "TypeLabel";
				}
				suc = false;
				return "";
			}

			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
			}

			/// <summary>
			/// Same mapping for a sort node. When Prefix is false the "lastItem." part is left out,
			/// giving just Path plus the property name.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;
				// When the previous node is an entity-access node, GetItem reads only the last
				// segment of Path.
				var currItem = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				switch(Node.Name)
				{
					case "ID":
						term = true;
						if (Prefix)
							return "lastItem." + Path + "ID";
						else
							return Path + "ID";
					case "TypeName":
						term = true;
						if (Prefix)
							return "lastItem." + Path + "TypeName";
						else
							return Path + "TypeName";
					case "TypeLabel":
						term = true;
						if (currItem.TypeLabel == null)
						{
							expr = false;
							return "null";
						}
						else
						{
							if (Prefix)
								return "lastItem." + Path + "TypeLabel";
							else
								return Path + "TypeLabel";
						}
				}
				suc = false;
				return "";
			}

			/// <summary>
			/// Resolves the entity that Path points to, using reflection. With an empty Path the
			/// item itself is cast. For a Path such as "A.B." it reads item.A.B, or only item.B
			/// when last is true. A result that is not a ShortMessageType gives null.
			/// </summary>
			protected ShortMessageType GetItem(object item, bool last)
			{
				if (Path.Trim() == "")
					return item as ShortMessageType;
				else
				{
					var path = Path.TrimEnd('.');
					var names = path.Split('.');
					object ret = item;
					if (last)
					{
						var pi = ret.GetType().GetProperty(names[names.Length - 1]);
						ret = pi.GetValue(ret, null);
					}
					else
					{
						for(int i = 0 ; i < names.Length ; i++)
						{
							var pi = ret.GetType().GetProperty(names[i]);
							ret = pi.GetValue(ret, null);
						}
					}
					return ret as ShortMessageType;
				}
			}

			/// <summary>
			/// _keys holds the names of the tie-break sort keys. _skeys holds the same keys as
			/// tokens, and RepoSqlQuery turns them into names when _keys is unset.
			/// </summary>
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;

			/// <summary>
			/// Parameter kept for reuse when there is no current filter, so repeated calls pass the
			/// same ParameterExpression and the continuation cache can hit.
			/// </summary>
			protected ParameterExpression curr_lambda_para = null;
			protected IExpressionNode LocalFilterExpr = null;

			/// <summary>
			/// Global filter shared by all providers of this type. InitGlobalFilter ANDs it into
			/// one lambda, and every query filter is built on its parameter.
			/// </summary>
			protected static Expression<Func<ShortMessageType, bool>> BuildinFilter = null;
			protected static Func<ShortMessageType, bool> BuildinFilter0 = null;
			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;
			protected Expression<Func<ShortMessageType, bool>> _currFilter = null;
			protected Func<ShortMessageType, bool> _currFilter0 = null;
			public string FilterExprCode = "";
			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr, false);
			}
			/// <summary>
			/// Compiles pexpr into _currFilter, _currFilter0 and FilterExprCode, or takes them from
			/// the Predicates cache. refresh forces the build and replaces the cached entry.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr, bool refresh)
			{
				ParameterExpression pfrom;
				Expression cac;
				LocalFilterExpr = pexpr;
				ArrayList exprl;
				IExpressionNode key = pexpr == null ? _nullExprKey : pexpr;
				lock (Predicates)
				if (refresh || !Predicates.TryGetValue(key, out exprl))
				{
					exprl = new ArrayList();
					Expression<Func<ShortMessageType, bool>> _currfilter = null;

					if (pexpr != null)
					{
						// When a global filter exists, its parameter is reused, so both bodies
						// refer to one lambda parameter and can be ANDed.
						pfrom = BuildinFilter == null ? Expression.Parameter(typeof(ShortMessageType), "d") :
							BuildinFilter.Parameters[0];
						cac = pexpr.Output(pfrom, out FilterExprCode);
						_currfilter = Expression.Lambda<Func<ShortMessageType, bool>>(cac, pfrom);
					}
					else _currfilter = null;
					// Three cases. With no global filter, the local filter is used alone or is
					// null. With both, the result is (!IsRecorded || global) && local. With only
					// the global filter, the result is !IsRecorded || global.
					if (BuildinFilter == null)
					{
						_currFilter = _currfilter;
						_currFilter0 = _currFilter == null ? null : _currFilter.Compile();
					}
					else if (_currfilter != null)
					{
					ParameterExpression _para = BuildinFilter.Parameters[0];
						// Entities whose IsRecorded is false pass the global part of the filter
						// whatever it says.
						var neu_binfl = Expression.Not(Expression.PropertyOrField(_para, "IsRecorded"));
						var or_binfl = Expression.OrElse(neu_binfl, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<ShortMessageType, bool>>(Expression.AndAlso(or_binfl, _currfilter.Body), _para);
						_currFilter0 = _currFilter.Compile();
					}
					else
					{
						ParameterExpression _para = BuildinFilter.Parameters[0];
						var neu_binfl = Expression.Not(Expression.PropertyOrField(_para, "IsRecorded"));
						var or_binfl = Expression.OrElse(neu_binfl, BuildinFilter.Body);
						_currFilter = Expression.Lambda<Func<ShortMessageType, bool>>(or_binfl, _para);
						_currFilter0 = _currFilter.Compile();
					}

					exprl.Add(_currFilter);
					exprl.Add(FilterExprCode);
					exprl.Add(_currFilter0);
					// A plain build adds a new key, while a refresh over an existing key replaces
					// that entry.
					if (!refresh || !Predicates.ContainsKey(key))
						Predicates.Add(key, exprl);
					else Predicates[key] = exprl;
				}
				else
				{
					// Cache hit: the three stored parts are copied back into this instance.
					_currFilter = (exprl[0] as Expression<Func<ShortMessageType, bool>>);
					FilterExprCode = exprl[1] as string;
					_currFilter0 = (exprl[2] as Func<ShortMessageType, bool>);
				}
				CurrFilterExpr = pexpr;
			}
			/// <summary>
			/// Sets or extends the global filter and returns its code text. A null pexpr removes it
			/// and returns "". Both paths empty Predicates, because every cached filter holds the
			/// global filter that was current when it was built.
			/// </summary>
			public static string InitGlobalFilter(IExpressionNode pexpr)
			{
				if (pexpr == null)
				{
					if (Predicates != null) lock (Predicates) Predicates.Clear();
					BuildinFilter = null;
					BuildinFilter0 = null;
					return "";
				}
				else
				{
					if (Predicates != null) lock (Predicates) Predicates.Clear();
					string campstr;
					ParameterExpression pfrom;
					Expression cac;
					// A second call ANDs the new condition onto the existing global body with the
					// same parameter, so global filters pile up until a null call clears them.
					if (BuildinFilter == null)
					{
						pfrom = Expression.Parameter(typeof(ShortMessageType), "d");
						cac = pexpr.Output(pfrom, true, out campstr);
						BuildinFilter = Expression.Lambda<Func<ShortMessageType, bool>>(cac, pfrom);
						BuildinFilter0 = BuildinFilter.Compile();
					}
					else
					{
						pfrom = BuildinFilter.Parameters[0];
						cac = pexpr.Output(pfrom, true, out campstr);
						var and = Expression.AndAlso(BuildinFilter.Body, cac);
						BuildinFilter = Expression.Lambda<Func<ShortMessageType, bool>>(and, pfrom);
						BuildinFilter0 = BuildinFilter.Compile();
					}
					return campstr;
				}
			}
			/// <summary>
			/// Drops one cached compiled filter, so the next InitQuery for that node builds it
			/// again.
			/// </summary>
			public void RemoveFilter(IExpressionNode key)
			{
				lock (Predicates) Predicates.Remove(key);
			}

#region Sql query
			/// <summary>
			/// Builds the SQL form of the query. ORDER BY comes from the sorter chain and the
			/// tie-break keys, and the WHERE text from the continuation predicate, the current
			/// filter and the context filter.
			/// </summary>
			public SqlQueryExpr RepoSqlQuery(CallContext cntx, ShortMessageTypeRepoBase repo, IRepoSpecs rspecs, ShortMessageType lastItem,
				out bool suc, out SetRefTree joins)
			{
				if (_keys == null && _skeys != null)
				{
					List<string> _kl = new List<string>();
					foreach(var k in _skeys)
						_kl.Add(k.Name);
					_keys = _kl.ToArray();
				}
				suc = true;
				SqlQueryExpr ret = new SqlQueryExpr();
				joins = new SetRefTree();
				Sorter.ToSql(cntx, rspecs, ret, joins);
				// Tie-break keys not already on the sorter's forward path are appended in the
				// sorter's direction. Keys reached through an entity-access node are skipped. For
				// TypeName desc this adds ID DESC.
				if (_keys != null && _keys.Length > 0)
				{
					var aftlst = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var fplst = Sorter.ForwardPath;
					foreach (var nd in aftlst)
					{
						if (nd.IsEntityAccess || (nd.PrevBy != null && nd.PrevBy.IsEntityAccess))
							continue;
						bool baa = false;
						foreach (var fnd in fplst)
						{
							if (fnd.Name == nd.Name) { baa = true; break; }
						}
						if (!baa)
						{
							nd.CurrDir = Sorter.CurrDir;
							nd.ToSql(cntx, rspecs, ret, joins);
						}
					}
				}
				Expression<Func<ShortMessageType, bool>> pred = null;
				Func<ShortMessageType, bool> pred0 = null;
				ParameterExpression pfrom;
				// The continuation predicate is built on the current filter's parameter when there
				// is one, the same rule GenQuery follows.
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(ShortMessageType), "d");
					pfrom = curr_lambda_para;
				}
				var nexpr = this.GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;

				string campstr;
				// Parts are ANDed in brackets. With continuation C, current filter F and context
				// filter X the text is "( C ) And ( F ) And ( X )". Without F it is "( C ) And ( X
				// )".
				if (nexpr != null)
				{
					nexpr.ToSql(cntx, rspecs, ret, joins, lastItem, false, out campstr);
					if (CurrFilterExpr != null)
					{
						SqlQueryExpr sret = new SqlQueryExpr();
						CurrFilterExpr.ToSql(cntx, rspecs, sret, joins, lastItem, false, out campstr);
						ret.FilterExpr.Insert(0, "( ");
						ret.FilterExpr.Append(" ) And ( " + sret.FilterExpr + " )");
					}
					if (cntx.ContextFilterExpr("ShortMessageType") != null &&
						cntx.ContextFilterExpr("ShortMessageType") is IExpressionNode)
					{
						var nnexpr = cntx.ContextFilterExpr("ShortMessageType") as IExpressionNode;
						SqlQueryExpr sret = new SqlQueryExpr();
						nnexpr.ToSql(cntx, rspecs, sret, joins, lastItem, false, out campstr);
						if (CurrFilterExpr != null)
							ret.FilterExpr.Append(" And ( " + sret.FilterExpr + " )");
						else
						{
							ret.FilterExpr.Insert(0, "( ");
							ret.FilterExpr.Append(" ) And ( " + sret.FilterExpr + " )");
						}
					}
				}
				else if (CurrFilterExpr != null)
				{
					// With no continuation, the current filter writes straight into ret and the
					// context filter is bracketed onto it.
					CurrFilterExpr.ToSql(cntx, rspecs, ret, joins, lastItem, false, out campstr);
					if (cntx.ContextFilterExpr("ShortMessageType") != null &&
						cntx.ContextFilterExpr("ShortMessageType") is IExpressionNode)
					{
						var nnexpr = cntx.ContextFilterExpr("ShortMessageType") as IExpressionNode;
						SqlQueryExpr sret = new SqlQueryExpr();
						nnexpr.ToSql(cntx, rspecs, sret, joins, lastItem, false, out campstr);
						ret.FilterExpr.Insert(0, "( ");
						ret.FilterExpr.Append(" ) And ( " + sret.FilterExpr + " )");
					}
				}
				else if (cntx.ContextFilterExpr("ShortMessageType") != null &&
					cntx.ContextFilterExpr("ShortMessageType") is IExpressionNode)
				{
					// With only a context filter, it becomes the whole WHERE text.
					var nnexpr = cntx.ContextFilterExpr("ShortMessageType") as IExpressionNode;
					nnexpr.ToSql(cntx, rspecs, ret, joins, lastItem, false, out campstr);
				}
				return ret;
			}
#endregion
		}

		#region Providers
		/// <summary>
		/// Provider that orders by ID. GetSortOptions gives it an empty key list, so no tie-break
		/// column is appended.
		/// </summary>
		public class QueryFromID : QueryProvider
		{
			public QueryFromID(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromID ret = new QueryFromID(this._keys);
				ret.p = p;
				// The copy shares the key array with the original.
				ret._keys = this._keys;
				return ret;
			}

			public override IEnumerable<ShortMessageType> GenQuery(CallContext cntx, ShortMessageType lastItem, out bool suc)
			{
				IEnumerable<ShortMessageType> ret;
				suc = true;
				// An IQueryable source stays queryable, so the ordering stays an expression tree
				// for its provider. Any other source is ordered in memory.
				if (Sorter.Ascending) {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderBy(d => d.ID);
					else ret = Source.OrderBy(d => d.ID);
				}
				else {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderByDescending(d => d.ID);
					else ret = Source.OrderByDescending(d => d.ID);
				}

				// Applies the selected then-by chain after the main ordering, and returns null
				// when a step fails.
				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if (!suc) return null;
				}

				// Appends each tie-break key not already on the forward path, in the sorter's
				// direction.
				if(_keys != null && _keys.Length > 0)
				{
					var aftlst = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var fplst = Sorter.ForwardPath;
					foreach(var nd in aftlst)
					{
						if(nd.IsEntityAccess || (nd.PrevBy != null && nd.PrevBy.IsEntityAccess))
							continue;
						bool baa = false;
						foreach(var fnd in fplst)
						{
							if(fnd.Name == nd.Name) { baa = true; break; }
						}
						if(!baa)
						{
							nd.CurrDir = Sorter.CurrDir;
							SortNode cnd;
							nd.Node.Append(ref ret, Sorter.Ascending, out cnd, out suc);
							if (!suc) return null;
						}
					}
				}

				Expression<Func<ShortMessageType, bool>> pred = null;
				Func<ShortMessageType, bool> pred0 = null;
				Func<ShortMessageType, bool> pred1 = null;
				ParameterExpression pfrom;
				// The continuation predicate must share the current filter's parameter, because
				// the two bodies are ANDed into one lambda below.
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(ShortMessageType), "d");
					pfrom = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;
				// With both predicates the lambda is their AndAlso. pred1 is the delegate version
				// for in-memory sources. With only the current filter, that filter is used as is.
				if(_currFilter != null)
				{
					if(pred != null)
					{
						pred = Expression.Lambda<Func<ShortMessageType, bool>>(Expression.AndAlso(
										pred.Body, _currFilter.Body), pfrom);
						pred1 = (d => pred0(d) && _currFilter0(d));
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				// IQueryable sources get the expression, and others get the combined delegate, or
				// pred0 when pred1 is null.
				if(pred != null)
				{
					if(ret is IQueryable<ShortMessageType>)
						ret = (ret as IQueryable<ShortMessageType>).Where(pred);
					else ret = ret.Where(pred1 != null ? pred1 : pred0);
				}
				return ret;
			}
		}

		/// <summary>
		/// Provider that orders by TypeName. It is built with "ID" as its key, so equal names are
		/// then ordered by ID in the same direction.
		/// </summary>
		public class QueryFromTypeName : QueryProvider
		{
			public QueryFromTypeName(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromTypeName ret = new QueryFromTypeName(this._keys);
				ret.p = p;
				ret._keys = this._keys;
				return ret;
			}

			public override IEnumerable<ShortMessageType> GenQuery(CallContext cntx, ShortMessageType lastItem, out bool suc)
			{
				IEnumerable<ShortMessageType> ret;
				suc = true;
				if (Sorter.Ascending) {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderBy(d => d.TypeName);
					else ret = Source.OrderBy(d => d.TypeName);
				}
				else {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderByDescending(d => d.TypeName);
					else ret = Source.OrderByDescending(d => d.TypeName);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if (!suc) return null;
				}

				// For example, TypeName descending with key ID gives
				// OrderByDescending(TypeName).ThenByDescending(ID), a fixed order among rows that
				// share a TypeName.
				if(_keys != null && _keys.Length > 0)
				{
					var aftlst = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var fplst = Sorter.ForwardPath;
					foreach(var nd in aftlst)
					{
						if(nd.IsEntityAccess || (nd.PrevBy != null && nd.PrevBy.IsEntityAccess))
							continue;
						bool baa = false;
						foreach(var fnd in fplst)
						{
							if(fnd.Name == nd.Name) { baa = true; break; }
						}
						if(!baa)
						{
							nd.CurrDir = Sorter.CurrDir;
							SortNode cnd;
							nd.Node.Append(ref ret, Sorter.Ascending, out cnd, out suc);
							if (!suc) return null;
						}
					}
				}

				Expression<Func<ShortMessageType, bool>> pred = null;
				Func<ShortMessageType, bool> pred0 = null;
				Func<ShortMessageType, bool> pred1 = null;
				ParameterExpression pfrom;
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(ShortMessageType), "d");
					pfrom = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;
				if(_currFilter != null)
				{
					if(pred != null)
					{
						pred = Expression.Lambda<Func<ShortMessageType, bool>>(Expression.AndAlso(
										pred.Body, _currFilter.Body), pfrom);
						pred1 = (d => pred0(d) && _currFilter0(d));
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(ret is IQueryable<ShortMessageType>)
						ret = (ret as IQueryable<ShortMessageType>).Where(pred);
					else ret = ret.Where(pred1 != null ? pred1 : pred0);
				}
				return ret;
			}
		}

		/// <summary>
		/// Provider that orders by TypeLabel, with ID appended as its tie-break key in the same way
		/// as TypeName.
		/// </summary>
		public class QueryFromTypeLabel : QueryProvider
		{
			public QueryFromTypeLabel(string[] keys) { _keys = keys; }
			public override QueryGenerator CreateCopy()
			{
				QueryFromTypeLabel ret = new QueryFromTypeLabel(this._keys);
				ret.p = p;
				ret._keys = this._keys;
				return ret;
			}

			public override IEnumerable<ShortMessageType> GenQuery(CallContext cntx, ShortMessageType lastItem, out bool suc)
			{
				IEnumerable<ShortMessageType> ret;
				suc = true;
				if (Sorter.Ascending) {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderBy(d => d.TypeLabel);
					else ret = Source.OrderBy(d => d.TypeLabel);
				}
				else {
					if(Source is IQueryable<ShortMessageType>)
						ret = (Source as IQueryable<ShortMessageType>).OrderByDescending(d => d.TypeLabel);
					else ret = Source.OrderByDescending(d => d.TypeLabel);
				}

				if (Sorter.CurrThenBy != null)
				{
					Sorter.CurrThenBy.Node.UpdateQuery(ref ret, out suc);
					if (!suc) return null;
				}

				if(_keys != null && _keys.Length > 0)
				{
					var aftlst = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
					var fplst = Sorter.ForwardPath;
					foreach(var nd in aftlst)
					{
						if(nd.IsEntityAccess || (nd.PrevBy != null && nd.PrevBy.IsEntityAccess))
							continue;
						bool baa = false;
						foreach(var fnd in fplst)
						{
							if(fnd.Name == nd.Name) { baa = true; break; }
						}
						if(!baa)
						{
							nd.CurrDir = Sorter.CurrDir;
							SortNode cnd;
							nd.Node.Append(ref ret, Sorter.Ascending, out cnd, out suc);
							if (!suc) return null;
						}
					}
				}

				Expression<Func<ShortMessageType, bool>> pred = null;
				Func<ShortMessageType, bool> pred0 = null;
				Func<ShortMessageType, bool> pred1 = null;
				ParameterExpression pfrom;
				if (_currFilter != null) pfrom = _currFilter.Parameters[0];
				else
				{
					if (curr_lambda_para == null)
						curr_lambda_para = Expression.Parameter(typeof(ShortMessageType), "d");
					pfrom = curr_lambda_para;
				}
				GenSeqPredicates(cntx, lastItem, _keys, pfrom, out pred, out pred0, out suc);
				if (!suc) return null;
				if(_currFilter != null)
				{
					if(pred != null)
					{
						pred = Expression.Lambda<Func<ShortMessageType, bool>>(Expression.AndAlso(
										pred.Body, _currFilter.Body), pfrom);
						pred1 = (d => pred0(d) && _currFilter0(d));
					}
					else
					{
						pred = _currFilter;
						pred0 = _currFilter0;
					}
				}
				if(pred != null)
				{
					if(ret is IQueryable<ShortMessageType>)
						ret = (ret as IQueryable<ShortMessageType>).Where(pred);
					else ret = ret.Where(pred1 != null ? pred1 : pred0);
				}
				return ret;
			}
		}
		#endregion
		#region SortNodes
		/// <summary>
		/// Sort node for the int ID column. It builds LINQ key selectors and SQL ORDER BY text, and
		/// offers TypeName and TypeLabel as then-bys.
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
			/// A column node leads nowhere, so Next is always null and setting it does nothing.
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
			/// Adds this column, then carries on recursively into whichever then-by is selected.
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
			/// A null Asc uses the node's own Ascending. The key lambda reads ID from the
			/// parameter, or from Provider.Accessor when one is set, using the provider's parameter
			/// when it has one so the expression fits the provider's others.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Expression<Func<T, int>> KeySelectorExpr;
				ParameterExpression p;
				if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
				else p = Provider.p;
				if (Provider.Accessor == null)
				{
					MemberExpression pm = Expression.PropertyOrField(p, "ID");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, int>>;
				}
				else {
					MemberExpression pm = Expression.PropertyOrField(Provider.Accessor, "ID");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, int>>;
				}
				// The compiled delegate is needed only by the in-memory branches. The queryable
				// branches use the expression.
				Func<T, int> KeySelector = KeySelectorExpr.Compile();
				// Ordered sources get ThenBy and unordered ones get OrderBy, so this column is
				// added after earlier keys and not put in their place. Queryable types are checked
				// first so a translatable query is not pulled into memory.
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

			/// <summary>
			/// Reads ID from the given expression cac over parameter p, and stores p on the
			/// provider so later nodes build on the same parameter.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Provider.p = p;
				Expression<Func<T, int>> KeySelectorExpr = Expression.Lambda((Expression.PropertyOrField(cac, "ID")), p) as Expression<Func<T, int>>;
				Func<T, int> KeySelector = KeySelectorExpr.Compile();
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

			/// <summary>
			/// Appends this column to ORDER BY, adding ", " when earlier columns exist. Without an
			/// appended path the column is qualified by the mapped schema and the ShortMessageTypes
			/// table, quoted with rspecs' quote strings. Otherwise CurrentPath is put in front of
			/// it.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageTypes" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// The then-bys are the other two columns. Off the top chain they are marked non-top,
			/// and the first current-table option found among the previous node's then-bys is
			/// added, so the user can step back to the base table.
			/// </summary>
			protected override void loadOptions()
			{
				var mlst = new List<SortNode>(
										new SortNode[] { new TypeNameSort(false, false, false, false),
										new TypeLabelSort(true, false, false, false) });
				if (!IsTopChain)
				{
					SortNode snd;
					foreach (var nd in mlst)
					{
						snd = nd;
						snd.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							snd = fdt;
							if (snd is CurrTableSortBase)
							{
								mlst.Add(snd); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the TypeName string column. It works like IDSort, with ID and TypeLabel as
		/// its then-bys.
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
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Expression<Func<T, string>> KeySelectorExpr;
				ParameterExpression p;
				if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
				else p = Provider.p;
				if (Provider.Accessor == null)
				{
					MemberExpression pm = Expression.PropertyOrField(p, "TypeName");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, string>>;
				}
				else {
					MemberExpression pm = Expression.PropertyOrField(Provider.Accessor, "TypeName");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, string>>;
				}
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

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Provider.p = p;
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda((Expression.PropertyOrField(cac, "TypeName")), p) as Expression<Func<T, string>>;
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
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageTypes" + rspecs._erq + "." + rspecs._elq + "TypeName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeName" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// The then-bys are ID and TypeLabel. Below the top chain the first current-table
			/// option from the previous node is added, as in IDSort.
			/// </summary>
			protected override void loadOptions()
			{
				var mlst = new List<SortNode>(
										new SortNode[] { new IDSort(false, false, false, false),
										new TypeLabelSort(true, false, false, false) });
				if (!IsTopChain)
				{
					SortNode snd;
					foreach (var nd in mlst)
					{
						snd = nd;
						snd.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							snd = fdt;
							if (snd is CurrTableSortBase)
							{
								mlst.Add(snd); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Sort node for the TypeLabel string column. Its options mark it nullable, and ID and
		/// TypeName are its then-bys.
		/// </summary>
		public class TypeLabelSort : SortNode
		{
			public TypeLabelSort() { }
			public TypeLabelSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public TypeLabelSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}

			public override SortNode CreateNode()
			{
				return new TypeLabelSort();
			}

			public override string Name
			{
				get
				{
					return "TypeLabel";
				}
			}

			public override string Property
			{
				get
				{
					return "TypeLabel";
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
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Expression<Func<T, string>> KeySelectorExpr;
				ParameterExpression p;
				if (Provider.p == null) p = Expression.Parameter(typeof(T), "d");
				else p = Provider.p;
				if (Provider.Accessor == null)
				{
					MemberExpression pm = Expression.PropertyOrField(p, "TypeLabel");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, string>>;
				}
				else {
					MemberExpression pm = Expression.PropertyOrField(Provider.Accessor, "TypeLabel");
					KeySelectorExpr = Expression.Lambda(pm, p) as Expression<Func<T, string>>;
				}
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

			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				bool asc = Asc == null ? Ascending : (bool)Asc;
				Provider.p = p;
				Expression<Func<T, string>> KeySelectorExpr = Expression.Lambda((Expression.PropertyOrField(cac, "TypeLabel")), p) as Expression<Func<T, string>>;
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
				string comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
				if (!sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "ShortMessageTypes" + rspecs._erq + "." + rspecs._elq + "TypeLabel" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
				else
					sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "TypeLabel" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
			}

			/// <summary>
			/// The then-bys are ID and TypeName, with the same rule for non-top chains and
			/// current-table options.
			/// </summary>
			protected override void loadOptions()
			{
				var mlst = new List<SortNode>(
										new SortNode[] { new IDSort(false, false, false, false),
										new TypeNameSort(false, false, false, false) });
				if (!IsTopChain)
				{
					SortNode snd;
					foreach (var nd in mlst)
					{
						snd = nd;
						snd.IsTopChain = false;
					}
					if (PrevBy != null)
					{
						foreach (var fdt in PrevBy.ThenBys)
						{
							snd = fdt;
							if (snd is CurrTableSortBase)
							{
								mlst.Add(snd); break;
							}
						}
					}
				}
				_thenBys = mlst.ToArray();
			}
		}

		/// <summary>
		/// Entity-access node for "this" table. It orders nothing itself and passes ordering on to
		/// the node in Next.
		/// </summary>
		public class CurrTableSort : CurrTableSortBase
		{
			public override string SetTypeID
			{
				get
				{
					return "ShortMessageTypeSetDS";
				}
			}

			SortNode _next = null;
			/// <summary>
			/// Being an entity-access node, it is skipped when tie-break keys are appended, and
			/// lets NextSorters offer then-bys at once.
			/// </summary>
			public CurrTableSort() { IsEntityAccess = true; }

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
				SortNode ntk;
				Append(ref Enum, out ntk, out Suc);
				// Append leaves next null when there is no Next, so the null check stops the
				// recursion.
				if (ntk != null && ntk.CurrThenBy != null && Suc)
				   ntk.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Hands the provider's parameter to Next and clears its Accessor, so the next column
			/// is read straight from the parameter. A null Next returns success with next null.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if (Next != null)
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
				if (Next != null)
				{
					Next.Provider.p = p;
					Next.Provider.Accessor = null;
					Next.Append(ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Resets the join pointer and the SQL path, so columns after this node are qualified
			/// by the base table again.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				joins.CurrentRef = null;
				sqlexpr.CurrentPath = "";
				sqlexpr.PathAppended = false;
			}

			/// <summary>
			/// Nothing to load, so this node offers no then-bys of its own.
			/// </summary>
			protected override void loadOptions()
			{
			}
		}

		#endregion
	}
}
