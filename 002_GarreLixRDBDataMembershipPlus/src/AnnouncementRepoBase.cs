/*
 * Declares the storage operations for Announcement entities that subclasses must implement, and
 * turns sort and filter token lists into query state. GetRepoQuery resolves the order tokens to a
 * lead SortToken. It joins the filter tokens with the set's own filter, parses them into an
 * AnnouncementFilter and attaches the result to the lead's provider. NextSorters and NextFilters
 * work out which tokens may come next while an expression is being typed. The nested providers
 * render the values of a previous item as expression text for sequential paging, following
 * reference chains through CurrThenBy and loading parent entities on demand. GenSeqPredicates
 * compiles those predicates and caches them in SeqFilters.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class AnnouncementRepoBase:IJointSet
	{
		public abstract string NextJoin(string membname,string psetid);
		
		public abstract bool RepoDoesExist(CallContext cntx);
		
		public abstract AnnouncementUpdateResult RepoAddOrUpdate(CallContext cntx,Announcement entity);
		
		public abstract void RepoRemove(CallContext cntx,Announcement entity);
		
		public abstract Announcement RepoLookupByKey(CallContext cntx,string _ID);
		
		public abstract Announcement RepoLoadEntityGraphRecurs(CallContext cntx,string _ID,EntitySetType[] excludedSets,EntitySetRelation[] futherDrillSets);
		
		public abstract List<Announcement> RepoLookupByNature(CallContext cntx,string _ID);
		
		public abstract Tuple<string,bool> RepoLoadEntityDescription(CallContext cntx,string _ID);
		
		public abstract void RepoUpdateEntityDescription(CallContext cntx,string _ID,string data);
		
		public abstract Application_ LoadUpperApplication_Ref(CallContext cntx,Announcement entity);
		
		public abstract UserGroup LoadUpperUserGroupRef(CallContext cntx,Announcement entity);
		
		public abstract User LoadUpperUserRef(CallContext cntx,Announcement entity);
		
		public abstract long RepoQueryItemCount(CallContext cntx,SortToken queryptr);
		
		public abstract IEnumerable<Announcement> RepoQuery(CallContext cntx,SortToken queryptr,int? maxcount = null);
		
		public abstract IEnumerable<Announcement> RepoQueryAll(CallContext cntx,SortToken queryptr,int? maxcount = null);
		
		public abstract long RepoConstraintQueryCount(CallContext cntx,AnnouncementSetConstraints constraints,SortToken queryptr);
		
		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx,AnnouncementSetConstraints[] cnstSets,SortToken queryptr);
		
		public abstract IEnumerable<Announcement> RepoConstraintQuery(CallContext cntx,AnnouncementSetConstraints constraints,SortToken queryptr,int? maxcount = null);
		
		public abstract IEnumerable<Announcement> RepoConstraintQueryAll(CallContext cntx,AnnouncementSetConstraints constraints,SortToken queryptr,int? maxcount = null);
		
		public abstract AnnouncementPageBlock RepoGetPageBlocks(CallContext cntx,int pagesize,SortToken queryptr,Announcement prevlast,int? maxblocks = null);
		
		public abstract IEnumerable<Announcement> RepoGetPageItems(CallContext cntx,int pagesize,SortToken queryptr,Announcement prevlast);
		
		public MembershipPlusRepoBase RDBContext
		{
			get;
			set;
		}
		
		/// <summary>
		/// Returns the lead sort node for the query. When the filter text is not empty, the parsed
		/// filter is also installed on that node's provider.
		/// </summary>
		public SortToken GetRepoQuery(QueryExpresion qexpr,AnnouncementSet set)
		{
			SortToken lead;
			// With no expression at all, the default order is the top-level option whose Name is
			// "ID", and only the set filter can apply.
			if(qexpr == null)
			{
				var sorters = GetSortOptions();
				lead = sorters.Where(d => d.Name == "ID").SingleOrDefault();
			}
			else
				AnnouncementRepoBase.BuildSorter(qexpr.OrderTks,out lead);

			var pe = new AnnouncementFilter();
			// Filter tokens are joined with single spaces, so the tokens Title, ==, "x" become the
			// text Title == "x".
			string fscript = "";
			if(qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach(var t in qexpr.FilterTks)
				{
					fscript += (fscript == ""?"":" ") + t.TkName;
				}
			}
			// Each side is wrapped in parentheses so that an || inside either part cannot bind
			// across the &&. For example, user text A and set filter B become "( A ) && ( B )".
			if(!string.IsNullOrEmpty(set.SetFilter))
			{
				if(string.IsNullOrEmpty(fscript))
					fscript = set.SetFilter;
				else
					fscript = "( " + fscript + " ) && ( " + set.SetFilter + " )";
			}
			if(fscript != "")
			{
				// The parser must return the root node pe itself. Any other result, null included,
				// means the text did not parse as one whole expression, so the method throws.
				var pexpr = lead.Provider.ParseBlock(pe,fscript);
				if(pexpr != pe)
					throw new System.Exception("filter expression error");
				(lead.Provider as AnnouncementRepoBase.QueryProvider).InitQuery(pe);
			}
			return lead;
		}

		/// <summary>
		/// Builds new tokens on every call, so the CurrDir and IsNodeSelected values set on one
		/// list never reach another. The returned list holds 12 options. The first ID token goes
		/// only into _keys, and the second goes into both lists. The three reference sorters each
		/// receive both ID tokens as their key array, while the scalar sorters are keyed by the
		/// "ID" name.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			var sorters = new List<SortToken>();
			var _keys = new List<SortToken>();
			SortToken sorter = new SortToken(new QueryFromID(new string[] { }),new IDSort(),0);
			_keys.Add(sorter);
			
			sorter = new SortToken(new QueryFromID(new string[] { }),new IDSort(),1);
			sorters.Add(sorter);
			_keys.Add(sorter);
			
			sorter = new SortToken(new QueryFromCreatedDate(new string[] {"ID"}),new CreatedDateSort(),2);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromDispOrder(new string[] {"ID"}),new DispOrderSort(),3);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromTitle(new string[] {"ID"}),new TitleSort(),4);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromExpireDate(new string[] {"ID"}),new ExpireDateSort(true,true,false),5);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromLastModified(new string[] {"ID"}),new LastModifiedSort(true,true,false),6);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromApplicationID(new string[] {"ID"}),new ApplicationIDSort(true,false,false),7);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromCreatedUserID(new string[] {"ID"}),new CreatedUserIDSort(true,false,false),8);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromGroupID(new string[] {"ID"}),new GroupIDSort(true,false,false),9);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromApplication_Ref(_keys.ToArray()),new Application_RefSort(true,false,false),10);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUserGroupRef(_keys.ToArray()),new UserGroupRefSort(true,false,false),11);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUserRef(_keys.ToArray()),new UserRefSort(true,false,false),12);
			sorters.Add(sorter);
			
			return sorters;
		}
		
		/// <summary>
		/// Removes "," tokens in place. The loop runs once per original element, and i advances
		/// only when nothing was removed, so the element that shifts into a freed slot is checked
		/// next. For example, [Title, ",", asc] becomes [Title, asc].
		/// </summary>
		static void trimOrderExpr(List<QToken> l)
		{
			int len = l.Count;
			int i = 0;
			for(int j=0;j<len;j++)
			{
				if(l[i].TkName.Trim() == ",")
					l.RemoveAt(i);
				else
					i++;
			}
		}
		
		/// <summary>
		/// Returns the last node of the resolved chain, while lead receives the first node.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters,out SortToken lead)
		{	
			bool isDir;
			return _buildSorter(sorters,out isDir,out lead);
		}
		
		/// <summary>
		/// The first token must name a top-level option. Each later token either sets the direction
		/// of the current node or steps into a ThenBy child with that name. Unknown names throw
		/// "sort syntax error". An empty list leaves both lead and the result null. IsDir reports
		/// whether the last token was a direction. For example, [Title, desc] selects the Title
		/// option, sets its CurrDir to Directions[1], sets IsDir to true and returns that Title
		/// node.
		/// </summary>
		public static SortToken _buildSorter(List<QToken> sorters,out bool IsDir,out SortToken lead)
		{
			lead = null;
			SortToken sorter = null;
			trimOrderExpr(sorters);
			IsDir = false;
			for(int i=0;i<sorters.Count;i++)
			{
				if(i == 0)
				{
					var _sorters = GetSortOptions();
					sorter = _sorters.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if(sorter == null)
						throw new System.Exception("sort syntax error");
					lead = sorter;
				}
				else
				{
					if(sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
					{
						// The direction is matched case-insensitively, so "asc" in any casing
						// chooses Directions[0].
						sorter.CurrDir = sorters[i].TkName.ToLower() == "asc"?sorter.Directions[0]:sorter.Directions[1];
						IsDir = true;
					}
					else
					{
						sorter = sorter.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
						if(sorter == null)
							throw new System.Exception("sort syntax error");
						IsDir = false;
					}
				}
			}
			
			// Only the node reached by the last token is flagged as selected.
			if(sorter != null)
				sorter.IsNodeSelected = true;
			return sorter;
		}
		
		/// <summary>
		/// Suggests the next order token. After nothing, after a direction, or at an entity-access
		/// node, it offers child sort options. Otherwise it offers asc and desc, because a plain
		/// node still needs a direction.
		/// </summary>
		public static TokenOptions NextSorters(List<QToken> sorters)
		{
			SortToken lead;
			bool isDir;
			var sorter = _buildSorter(sorters,out isDir,out lead);
			bool IsEntityAccessStart = false;
			IEnumerable<SortToken> options;
			
			if(sorter == null)
			{
				// With no tokens yet, all 12 top-level options are offered, and CanBeClosed stays
				// false because lead is null.
				options = GetSortOptions();
			}
			else
			{
				options = sorter.ThenBys;
				IsEntityAccessStart = sorter.IsEntityAccess;
			}
			
			var sl = new List<QToken>();
			var opts = new TokenOptions();
			opts.Hint = "";
			opts.CanBeClosed = false;
			opts.Options = new List<QToken>();
			if(sorter == null || isDir || sorter.IsEntityAccess)
			{
				foreach(var op in options)
				{
					// When the current node is an entity access, options whose Node is a
					// CurrTableSortBase are left out. Elsewhere those options are shown as "this".
					if(IsEntityAccessStart && op.Node is CurrTableSortBase)
					{
					}
					else
					{
						var t = new QToken();
						t.TkName = op.Name;
						if(op.Node is CurrTableSortBase)
							t.DisplayAs = "this";
						else
							t.DisplayAs = op.DisplayLabel;
							
						t.IsEntityAccess = op.IsEntityAccess;
						opts.Options.Add(t);
					}
				}
				// The expression can be closed only after a lead exists, and CurrentExpr then
				// shows its sort code.
				if(lead != null)
				{
					opts.CurrentExpr = lead.SortExprCode;
					opts.CanBeClosed = true;
				}
			}
			else
			{
				var t = new QToken();
				t.TkName = "asc";
				t.DisplayAs = Resources.StringResources.Ascending;
				t.IsExternal = true;
				opts.Options.Add(t);

				t = new QToken();
				t.TkName = "desc";
				t.DisplayAs = Resources.StringResources.Descending;
				t.IsExternal = true;
				opts.Options.Add(t);
			}
			return opts;
		}
		
		/// <summary>
		/// Suggests the next filter token for the partial text tkstr. It rebuilds the order chain,
		/// which trims qexpr.OrderTks, and reparses every filter token typed so far. It then asks
		/// the parsed node which tokens can follow. A null parse, or text that does not match,
		/// throws "syntax error". qt ends up holding the last filter token.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr,string tkstr)
		{
			SortToken lead;
			AnnouncementRepoBase.BuildSorter(qexpr.OrderTks,out lead);
			var pe = new AnnouncementFilter();
			string fscript = "";
			QToken qt = null;
			foreach(var _qtk in qexpr.FilterTks)
			{
				var qtk = _qtk;
				fscript += (fscript == ""?"":" ") + qtk.TkName;
				qt = qtk;
			}
			var sf = lead.Provider.ParseBlock(pe,fscript);
		
			string neededstr;
			List<TextToken> nlist;
			
			if(sf == null || !sf.MatchOps(0,tkstr.TrimStart(),out nlist,out neededstr))
				throw new System.Exception("syntax error");

			var opts = new TokenOptions();
			opts.Hint = neededstr;
			// The filter can be closed only when the parse returned the root itself as a completed
			// FilterExpr.
			opts.CanBeClosed = (sf == pe && sf is FilterExpr && (sf as FilterExpr).IsCompleted);
			if(opts.CanBeClosed)
			{
				// With no filter tokens, CurrentExpr is left unset even when the filter can be
				// closed.
				if(qexpr.FilterTks.Count > 0)
				{
					var qp = lead.Provider as AnnouncementRepoBase.QueryProvider;
					qp.InitQuery(sf,true);
					opts.CurrentExpr = qp.FilterExprCode;
				}
			}
			
			opts.Options = new List<QToken>();
			foreach(var nl in nlist)
			{
				var t = new QToken{
					TkType = nl.TokenType.ToString(),
					TkName = nl.Token_,
					DisplayAs = nl.Token_
				};
				
				opts.Options.Add(t);
			}

			// No candidate tokens together with the string-value hint means a free string literal
			// comes next, so the caller is told to quote it.
			if(opts.Options.Count == 0)
			{
				if(neededstr == Resources.StringResources.StrValHint)
					opts.QuoteVal = true;
			}
			else
			{
				// Walks up through Parent_ from the parsed node. The first group FilterExpr found
				// adds a single ")" option. This is skipped right after a "(" token, so an empty
				// group is never offered a close.
				if(sf is FilterExpr && qt != null && qt.TkName != "(")
				{
					var s = sf;
					while(s != null)
					{
						if(s is FilterExpr && (s as FilterExpr).IsGroup)
						{
							opts.Options.Add(new QToken{TkType = TextToken.Kind.EndGroup.ToString(),TkName = ")",DisplayAs = ")"});
							break;
						}
						s = s.Parent_;
					}
				}
			}
			
			return opts;
		}
	
		/// <summary>
		/// Both set type IDs are fixed to "AnnouncementSetDS".
		/// </summary>
		public abstract class QueryProviderBase:QueryGenerator
		{
			public override string SetTypeID {
				get {
					return "AnnouncementSetDS";
				}
			}
			
			public override string ParentSetTypeID  {
				get {
					return "AnnouncementSetDS";
				}
			}
		}
		
		
		/// <summary>
		/// Adds no syntax of its own: CreateParser returns null. The node overloads count one step
		/// and then hand the work to the provider of Node.CurrThenBy.
		/// </summary>
		public class CurrentTableQueryProvider:QueryGenerator
		{
			public override string SetTypeID {
				get {
					return "AnnouncementSetDS";
				}
			}
			
			public override string ParentSetTypeID  {
				get {
					return "AnnouncementSetDS";
				}
			}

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
			/// The copy shares the same _keys array and carries over p.
			/// </summary>
			public override QueryGenerator CreateCopy()
			{
				return new CurrentTableQueryProvider(_keys) {p = this.p };
			}

			public override string GetEntityProperty(CallContext cntx,object item,string Name,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				// The name form always succeeds with an empty string and counts one step.
				suc = true;
				expr = true;
				steps++;
				return "";
			}
			
			public override string GetEntityProperty(CallContext cntx,object item,SortToken Node,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				steps++;
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx,item,Node.CurrThenBy,ref steps,ref term,out expr,out suc);
			}

			public override string GetEntityProperty(CallContext cntx,object item,SortToken Node,bool Prefix,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				steps++;
				return Node.CurrThenBy.Provider.GetEntityProperty(cntx,item,Node.CurrThenBy,Prefix,ref steps,ref term,out expr,out suc);
			}
		}
		
		public abstract partial class QueryProvider:QueryProviderBase
		{
			public IEnumerable<Announcement> Source {get;set;}
			/// <summary>
			/// Always true for this provider.
			/// </summary>
			public bool IsMainList {
				get {
					return true;
				}
			}
			
			public QueryProvider()
			{
			}
			
			public abstract IEnumerable<Announcement> GenQuery(CallContext cntx,Announcement lastItem,out bool suc);
			public override IExpressionNode CreateParser()
			{
				return new AnnouncementFilter();
			}
			
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			
			protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
			protected IExpressionNode LocalFilterExpr = null;
			
			public IExpressionNode CurrFilterExpr = null;
			public IExpressionNode BuildinFilterExpr = null;
			protected Expression<Func<Announcement,bool>> _currFilter = null;
			protected Func<Announcement,bool> _currFilter0 = null;
			public string FilterExprCode = "";
			
			
			/// <summary>
			/// With no lastItem it returns null, with suc true and both predicates null. Otherwise
			/// the filter text from GetSeqFilterExpression is parsed into a lambda over d, with
			/// lastItem embedded as a constant, and then compiled. The result is returned as
			/// NextExpr, which is the parsed root. If the filter text cannot be produced or parsed,
			/// suc is false and the method returns null.
			/// </summary>
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx,Announcement lastItem,string[] Keys,System.Linq.Expressions.ParameterExpression d,out Expression<Func<Announcement,bool>> pred,out Func<Announcement,bool> pred0,out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode NextExpr = null;
				if(lastItem != null)
				{
					string filterstr = GetSeqFilterExpression(cntx,lastItem,Keys,out suc);
					
					if(!suc)
						return null;
					// Cache key example: an item with ID a1 and filter text X gives "a1_(X)".
					string filterkey = lastItem.ID+"_("+filterstr+")";
					ArrayList t = null;
					// The lock covers the lookup, the parse and the compile, so concurrent callers
					// do not rebuild or overwrite the same entry halfway.
					lock(SeqFilters)
					if(!SeqFilters.TryGetValue(filterkey,out t)
					   || (t[2] as System.Linq.Expressions.ParameterExpression) != d)
					{
						// A cached entry is reused only if it was built with this same
						// ParameterExpression instance, because the stored lambda is bound to d.
						IExpressionNode pe = CreateParser();
						IExpressionNode rexpr = ParseBlock(pe,filterstr);
						if(rexpr != null && pe == rexpr)
						{
							var cn = System.Linq.Expressions.Expression.Constant(lastItem);
							string exprbody;
							var exprb = rexpr.Output(d,cn,false,out exprbody);
							pred = System.Linq.Expressions.Expression.Lambda<Func<Announcement,bool>>(exprb,new System.Linq.Expressions.ParameterExpression[]{d});
							pred0 = pred.Compile();
							
							// Slots: 0 holds the expression, 1 the compiled delegate, 2 the
							// parameter and 3 the parser root. Adding a new key clears SeqFilters
							// first, so this path keeps only the latest key.
							if(t == null)
							{
								t = new ArrayList();
								t.Add(pred);
								t.Add(pred0);
								t.Add(d);
								t.Add(pe);
								SeqFilters.Clear();
								SeqFilters.Add(filterkey,t);
							}
							else
							{
								t[0] = (object)pred;
								t[1] = (object)pred0;
								t[2] = (object)d;
								t[3] = (object)pe;
							}
							NextExpr = pe;
						}
						else
							suc = false;
					}
					else
					{
						// Cache hit: the stored forms are reused without parsing again.
						pred = (t[0] as Expression<Func<Announcement,bool>>);
						pred0 = (t[1] as Func<Announcement,bool>);
						NextExpr = (t[3] as IExpressionNode);
					}
					return NextExpr;
				}
				else
					return null;
			}
			
			/// <summary>
			/// Renders a property of the item as expression text. ID, Description, DispOrder, Title
			/// and the non-null foreign keys come back as a path such as "lastItem." plus Path plus
			/// the name, with expr true. For example, an empty Path and ID give "lastItem.ID".
			/// Dates come back as invariant literals in the form yyyy-MM-dd HH:mm:ss.fff followed
			/// by " Utc", with expr false. A missing value gives the literal "null". An unknown
			/// name returns "" with suc false.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx,object item,string Name,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				expr = true;
				suc = true;
				
				// The item is resolved by walking the whole Path, because this overload has no
				// node to tell whether the object is already the parent.
				var itm = GetItem(item,false);
				
				switch(Name)
				{
					case "ID":
					{
						term = true;
						return "lastItem."+Path+"ID";
					}
					case "CreatedDate":
					{
						expr = false;
						term = true;
						return itm.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "Description":
					{
						term = true;
						return "lastItem."+Path+"Description";
					}
					case "DispOrder":
					{
						term = true;
						return "lastItem."+Path+"DispOrder";
					}
					case "Title":
					{
						term = true;
						return "lastItem."+Path+"Title";
					}
					case "ExpireDate":
					{
						expr = false;
						term = true;
						if(!itm.ExpireDate.HasValue)
						{
							expr = false;
							return "null";
						}
						return itm.ExpireDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "LastModified":
					{
						expr = false;
						term = true;
						if(!itm.LastModified.HasValue)
						{
							expr = false;
							return "null";
						}
						return itm.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "ApplicationID":
					{
						term = true;
						if(itm.ApplicationID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"ApplicationID";
					}
					case "CreatedUserID":
					{
						term = true;
						if(itm.CreatedUserID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"CreatedUserID";
					}
					case "GroupID":
					{
						term = true;
						if(itm.GroupID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"GroupID";
					}
				}
				suc = false;
				return "";
			}
			
			/// <summary>
			/// Same as the full overload with Prefix true, so paths start with "lastItem.".
			/// </summary>
			public override string GetEntityProperty(CallContext cntx,object item,SortToken Node,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				return GetEntityProperty(cntx,item,Node,true,ref steps,ref term,out expr,out suc);
			}

			/// <summary>
			/// Prefix false leaves out the "lastItem." start, so a caller that is composing a
			/// reference chain can add the prefix once at the top. Value rendering, null handling
			/// and the failure result follow the by-name overload.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx,object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
			{
				expr = true;
				suc = true;

				// When the previous node was an entity access, item already holds the parent
				// object, so only the last Path segment is read.
				var itm = GetItem(item,Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
				switch(Node.Name)
				{
					case "ID":
					{
						term = true;
						if(Prefix)
							return "lastItem."+Path+"ID";
						else
							return ""+Path+"ID";
					}
					case "CreatedDate":
					{
						expr = false;
						term = true;
						return itm.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "Description":
					{
						term = true;
						if(Prefix)
							return "lastItem."+Path+"Description";
						else
							return ""+Path+"Description";
					}
					case "DispOrder":
					{
						term = true;
						if(Prefix)
							return "lastItem."+Path+"DispOrder";
						else
							return ""+Path+"DispOrder";
					}
					case "Title":
					{
						term = true;
						if(Prefix)
							return "lastItem."+Path+"Title";
						else
							return ""+Path+"Title";
					}
					case "ExpireDate":
					{
						expr = false;
						term = true;
						if(!itm.ExpireDate.HasValue)
						{
							expr = false;
							return "null";
						}
						return itm.ExpireDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "LastModified":
					{
						expr = false;
						term = true;
						if(!itm.LastModified.HasValue)
						{
							expr = false;
							return "null";
						}
						return itm.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "ApplicationID":
					{
						term = true;
						if(itm.ApplicationID == null)
						{
							expr = false;
							return "null";
						}
						if(Prefix) return "lastItem."+Path+"ApplicationID";
						return ""+Path+"ApplicationID";
					}
					case "CreatedUserID":
					{
						term = true;
						if(itm.CreatedUserID == null)
						{
							expr = false;
							return "null";
						}
						if(Prefix) return "lastItem."+Path+"CreatedUserID";
						return ""+Path+"CreatedUserID";
					}
					case "GroupID":
					{
						term = true;
						if(itm.GroupID == null)
						{
							expr = false;
							return "null";
						}
						if(Prefix) return "lastItem."+Path+"GroupID";
						return ""+Path+"GroupID";
					}
					// A reference node needs a child node to name the target property. Without one
					// the call fails with suc false.
					case "Application_Ref":
					{
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null;
						}
						steps++;
						string Code;
						string PrevPath = Node.CurrThenBy.Provider.Path;
						// Points the child provider's Path below this reference, so the names it
						// builds are relative to the referenced entity.
						Node.CurrThenBy.Provider.Path = Path+"Application_Ref.";
						var _itm = itm;
						// The parent is loaded only when there is a context, a foreign key and no
						// loaded reference. Otherwise a missing parent yields the literal "null"
						// with term = false and expr = false.
						if(cntx != null && _itm.ApplicationID != null && _itm.Application_Ref == null)
						{
							// The loaded parent is stored on the item, so later calls for the same
							// item skip the load.
							var r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
							_itm.Application_Ref = r.LoadUpperApplication_Ref(cntx,_itm);
						}
						if(_itm.Application_Ref == null)
						{
							term = false;
							expr = false;
							Code = "null";
						}
						else if(Node.CurrThenBy == null)
						{
							term = false;
							Code = null;
						}
						else
						{
							// The child is asked without the prefix. "lastItem." is added only
							// when the child returned a path rather than a literal.
							if(Prefix)
							{
								var lpath = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
								if(expr)
									Code = "lastItem."+lpath;
								else
									Code = lpath;
							}
							else
								Code = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
						}
						// A failure inside the child makes the whole reference path fail.
						if(!suc)
							return null;
						return Code;
					}
					// Same pattern as Application_Ref, with the parent group looked up through
					// GroupID.
					case "UserGroupRef":
					{
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null;
						}
						steps++;
						string Code;
						string PrevPath = Node.CurrThenBy.Provider.Path;
						Node.CurrThenBy.Provider.Path = Path+"UserGroupRef.";
						var _itm = itm;
						if(cntx != null && _itm.GroupID != null && _itm.UserGroupRef == null)
						{
							var r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
							_itm.UserGroupRef = r.LoadUpperUserGroupRef(cntx,_itm);
						}
						if(_itm.UserGroupRef == null)
						{
							term = false;
							expr = false;
							Code = "null";
						}
						else if(Node.CurrThenBy == null)
						{
							term = false;
							Code = null;
						}
						else
						{
							if(Prefix)
							{
								var lpath = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
								if(expr)
									Code = "lastItem."+lpath;
								else
									Code = lpath;
							}
							else
								Code = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
						}
						if(!suc)
							return null;
						return Code;
					}
					// Same pattern again, with the parent user looked up through CreatedUserID.
					case "UserRef":
					{
						if(Node.CurrThenBy == null)
						{
							suc = false;
							return null;
						}
						steps++;
						string Code;
						string PrevPath = Node.CurrThenBy.Provider.Path;
						Node.CurrThenBy.Provider.Path = Path+"UserRef.";
						var _itm = itm;
						if(cntx != null && _itm.CreatedUserID != null && _itm.UserRef == null)
						{
							var r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
							_itm.UserRef = r.LoadUpperUserRef(cntx,_itm);
						}
						if(_itm.UserRef == null)
						{
							term = false;
							expr = false;
							Code = "null";
						}
						else if(Node.CurrThenBy == null)
						{
							term = false;
							Code = null;
						}
						else
						{
							if(Prefix)
							{
								var lpath = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
								if(expr)
									Code = "lastItem."+lpath;
								else
									Code = lpath;
							}
							else
								Code = Node.CurrThenBy.Provider.GetEntityProperty(cntx,itm,Node.CurrThenBy,false,ref steps,ref term,out expr,out suc);
						}
						if(!suc)
							return null;
						return Code;
					}
				}
				suc = false;
				return "";
			}
			
			/// <summary>
			/// An empty Path means item is the Announcement itself.
			/// </summary>
			protected Announcement GetItem(object item, bool last)
			{
				if(Path.Trim() == "")
					return item as Announcement;
				// The trailing dot is removed before splitting, so Path "A.B." gives ["A","B"].
				string[] parts = Path.TrimEnd('.').Split('.');
				object obj = item;
				// last reads only the final segment (item.B). Otherwise every segment is walked
				// from item (item.A.B). A result that is not an Announcement becomes null.
				if(last)
				{
					var prop = obj.GetType().GetProperty(parts[parts.Length - 1]);
					obj = prop.GetValue(obj,null);
				}
				else
				{
					for(int k=0;k<parts.Length;k++)
					{
						var prop = obj.GetType().GetProperty(parts[k]);
						obj = prop.GetValue(obj,null);
					}
				}
				return obj as Announcement;
			}
			
			/// <summary>
			/// Shortcut that always passes false as the second argument.
			/// </summary>
			public void InitQuery(IExpressionNode pexpr)
			{
				InitQuery(pexpr,false);
			}
		}
	}
}
