/*
 * Turns a query expression into a sort token and a filter for short messages, and lists the tokens
 * that may come next while a query is being typed. GetSortOptions builds a fresh tree of sort
 * tokens, and _buildSorter walks that tree by token name and direction. GetRepoQuery, NextSorters
 * and NextFilters all start from that walk. A filter script is formed by joining filter token
 * names with spaces, and the lead token's provider parses it against a new ShortMessageFilter.
 * Storage is left to the abstract Repo members, which a derived class supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Head of the ShortMessage repository base: the storage members the store implements, the
	/// query entry points and the sort options. The providers and sort nodes are in the
	/// ShortMessageRepoBase pieces beside this file.
	/// </summary>
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		public abstract string NextJoin(string membname, string psetid);
		
		public abstract bool RepoDoesExist(CallContext cntx);
		
		public abstract ShortMessageUpdateResult RepoAddOrUpdate(CallContext cntx, ShortMessage entity);
		
		public abstract void RepoRemove(CallContext cntx, ShortMessage entity);
		
		public abstract ShortMessage RepoLookupByKey(CallContext cntx, string _ID);
		
		public abstract ShortMessage RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
		
		public abstract List<ShortMessage> RepoLookupByNature(CallContext cntx, string _ID);
		
		public abstract Tuple<byte[], bool> RepoLoadEntityMsgData(CallContext cntx, string _ID);
		
		public abstract void RepoUpdateEntityMsgData(CallContext cntx, string _ID, byte[] data);
		
		public abstract Application_ LoadUpperApplication_Ref(CallContext cntx, ShortMessage entity);
		
		public abstract ShortMessage LoadUpperUpperRef(CallContext cntx, ShortMessage entity);
		
		public abstract ShortMessageType LoadUpperShortMessageTypeRef(CallContext cntx, ShortMessage entity);
		
		public abstract UserGroup LoadUpperUserGroupRef(CallContext cntx, ShortMessage entity);
		
		public abstract User LoadUpperUser_FromID(CallContext cntx, ShortMessage entity);
		
		public abstract User LoadUpperUser_ToID(CallContext cntx, ShortMessage entity);
		
		public abstract IEnumerable<ShortMessageAttachment> RepoQueryLowerShortMessageAttachments(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessageAttachment> RepoQueryAllLowerShortMessageAttachments(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessageAudience> RepoQueryLowerShortMessageAudiences(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessageAudience> RepoQueryAllLowerShortMessageAudiences(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessages(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessages(CallContext cntx, ShortMessage entity, SortToken queryptr);
		
		public abstract IEnumerable<EntityAbs<ShortMessage>> RepoLoadRoots(CallContext cntx);
		
		public abstract EntityAbs<ShortMessage> RepoLoadParent(CallContext cntx, EntityAbs<ShortMessage> node);
		
		public abstract IEnumerable<EntityAbs<ShortMessage>> RepoLoadChildren(CallContext cntx, EntityAbs<ShortMessage> node);
		
		public abstract EntityAbs<ShortMessage> RepoLoadHierarchyRecurs(CallContext cntx, ShortMessage entity, int uplev = -1, int lowlev = -1);
		
		public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessage> RepoQuery(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<ShortMessage> RepoQueryAll(CallContext cntx, SortToken queryptr, int? maxcount = null);
		
		public abstract long RepoConstraintQueryCount(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr);
		
		public abstract ConstraintsPtr[] RepoConstraintsFindMatches(CallContext cntx, ShortMessageSetConstraints[] cnstSets, SortToken queryptr);
		
		public abstract IEnumerable<ShortMessage> RepoConstraintQuery(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		public abstract IEnumerable<ShortMessage> RepoConstraintQueryAll(CallContext cntx, ShortMessageSetConstraints constraints, SortToken queryptr, int? maxcount = null);
		
		public abstract ShortMessagePageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, ShortMessage prevlast, int? maxblocks = null);
		
		public abstract IEnumerable<ShortMessage> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, ShortMessage prevlast);
		
		public MembershipPlusRepoBase RDBContext
		{
			get;
			set;
		}
		
		public SortToken GetRepoQuery(QueryExpresion qexpr,ShortMessageSet set)
		{
			// With no expression, the lead is the option named ID from a fresh option list;
			// otherwise the order tokens choose it. Only the lead is kept here, because its
			// provider is the one that parses and initializes the filter.
			SortToken lead;
			if(qexpr == null)
			{
				var sorters = GetSortOptions();
				lead = sorters.Where(d => d.Name == "ID").SingleOrDefault();
			}
			else
				ShortMessageRepoBase.BuildSorter(qexpr.OrderTks,out lead);

			var pe = new ShortMessageFilter();
			string fscript = "";
			// Filter token names are joined with single spaces, so the tokens A, ==, 1 give the
			// script "A == 1".
			if(qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
			{
				foreach(var t in qexpr.FilterTks)
				{
					fscript += (fscript == ""?"":" ") + t.TkName;
				}
			}
			// A non-empty set filter is ANDed with the user's filter, each side in parentheses:
			// the script above with set filter B gives "( A == 1 ) && ( B )". With no user tokens,
			// the set filter is used alone.
			if(!string.IsNullOrEmpty(set.SetFilter))
			{
				if(string.IsNullOrEmpty(fscript))
					fscript = set.SetFilter;
				else
					fscript = "( " + fscript + " ) && ( " + set.SetFilter + " )";
			}
			// With no filter text at all, the lead is returned without parsing or InitQuery.
			if(fscript != "")
			{
				// The parsed root must be the ShortMessageFilter passed in. Any other return means
				// the token text did not parse as one complete filter.
				var pexpr = lead.Provider.ParseBlock(pe,fscript);
				if(pexpr != pe)
					throw new System.Exception("filter expression error");
				(lead.Provider as ShortMessageRepoBase.QueryProvider).InitQuery(pe);
			}
			return lead;
		}

		/// <summary>
		/// Builds a fresh token tree on every call. ID is the key: it is the tie-breaker of every
		/// other sort and the then-by list of the reference sorts; the current-table option is added
		/// only when BackTracking is set.
		/// </summary>
		public static List<SortToken> GetSortOptions(bool BackTracking = false)
		{
			var sorters = new List<SortToken>();
			var _keys = new List<SortToken>();
			// _keys collects the two ID tokens that become the then-by list of each reference
			// sort. The first ID token is kept out of the returned list, so only the second is
			// offered as a top-level option.
			SortToken sorter = new SortToken(new QueryFromID(new string[] { }),new IDSort(false,false,false),0);
			_keys.Add(sorter);
			
			sorter = new SortToken(new QueryFromID(new string[] { }),new IDSort(false,false,false),1);
			sorters.Add(sorter);
			_keys.Add(sorter);
			
			// Column sorts name ID as their then-by. The third argument counts up from 0 across
			// all tokens built here.
			sorter = new SortToken(new QueryFromCreatedDate(new string[] {"ID"}),new CreatedDateSort(false,false,false),2);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromMsgText(new string[] {"ID"}),new MsgTextSort(false,false,false),3);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromLastModified(new string[] {"ID"}),new LastModifiedSort(true,true,false),4);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromMsgDataLastModified(new string[] {"ID"}),new MsgDataLastModifiedSort(true,true,false),5);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromMsgDataLink(new string[] {"ID"}),new MsgDataLinkSort(true,false,false),6);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromMsgDataMime(new string[] {"ID"}),new MsgDataMimeSort(true,false,false),7);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromMsgTitle(new string[] {"ID"}),new MsgTitleSort(true,false,false),8);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromApplicationID(new string[] {"ID"}),new ApplicationIDSort(false,false,false),9);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromFromID(new string[] {"ID"}),new FromIDSort(false,false,false),10);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromTypeID(new string[] {"ID"}),new TypeIDSort(false,false,false),11);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromGroupID(new string[] {"ID"}),new GroupIDSort(true,false,false),12);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromReplyToID(new string[] {"ID"}),new ReplyToIDSort(true,false,false),13);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromToID(new string[] {"ID"}),new ToIDSort(true,false,false),14);
			sorters.Add(sorter);
			
			// Each reference sort gets its own array copy of _keys, holding both ID tokens as its
			// then-by list.
			sorter = new SortToken(new QueryFromApplication_Ref(_keys.ToArray()),new Application_RefSort(true,false,false),15);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUpperRef(_keys.ToArray()),new UpperRefSort(true,false,false),16);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromShortMessageTypeRef(_keys.ToArray()),new ShortMessageTypeRefSort(true,false,false),17);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUserGroupRef(_keys.ToArray()),new UserGroupRefSort(true,false,false),18);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUser_FromID(_keys.ToArray()),new User_FromIDSort(true,false,false),19);
			sorters.Add(sorter);
			
			sorter = new SortToken(new QueryFromUser_ToID(_keys.ToArray()),new User_ToIDSort(true,false,false),20);
			sorters.Add(sorter);
			
			if(BackTracking)
				sorters.Add(new SortToken(new CurrentTableQueryProvider(_keys.ToArray()),new CurrTableSort(),21));
			
			return sorters;
		}
		
		/// <summary>
		/// Removes comma tokens in place, which also changes the caller's order token list. The
		/// loop runs once per original element: each pass either removes the item at i, leaving the
		/// next item at that index, or moves i on. For example, ID , asc becomes ID asc.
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
		/// Returns the deepest selected node, gives the root through lead, and drops the direction
		/// flag.
		/// </summary>
		public static SortToken BuildSorter(List<QToken> sorters,out SortToken lead)
		{	
			bool isDir;
			return _buildSorter(sorters,out isDir,out lead);
		}
		
		/// <summary>
		/// The first token must name a top-level option and becomes lead. Each later token either
		/// sets the direction of the current node or steps to the then-by of that name, and an
		/// unknown name at any level throws "sort syntax error". IsDir tells whether the last token
		/// was a direction, and the node reached is marked selected. An empty list returns null
		/// with lead null.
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
					// Options come from a tree built by this call, so the CurrDir and
					// IsNodeSelected changes below land on new tokens.
					var _sorters = GetSortOptions();
					sorter = _sorters.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();
					if(sorter == null)
						throw new System.Exception("sort syntax error");
					lead = sorter;
				}
				else
				{
					// For the tokens X, desc, ID: X is found, desc sets X's direction to
					// Directions[1], and ID is then looked up among X's then-bys.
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
			
			if(sorter != null)
				sorter.IsNodeSelected = true;
			return sorter;
		}
		
		/// <summary>
		/// Lists what may follow the order tokens typed so far. With nothing typed, the top-level
		/// options are offered. After a direction, or when the last node has entity access, that
		/// node's then-bys are offered and the expression may be closed. After a plain node, only
		/// asc and desc are offered.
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
					// Under an entity-access node the current-table option is left out; elsewhere
					// it is shown as "this".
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
				// lead is null only when no order tokens were given, so an empty order expression
				// cannot be closed.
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
		/// Checks the text being typed, tkstr, against the filter parsed so far and lists the
		/// tokens that may follow it. The order tokens are built first because the lead's provider
		/// does the parsing. A failed parse or a failed match throws "syntax error", and Hint
		/// carries the needed input that MatchOps reports.
		/// </summary>
		public static TokenOptions NextFilters(QueryExpresion qexpr,string tkstr)
		{
			SortToken lead;
			ShortMessageRepoBase.BuildSorter(qexpr.OrderTks,out lead);
			var pe = new ShortMessageFilter();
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
			// Closing is allowed only when the parse ended on the root filter itself and that
			// filter is complete.
			opts.CanBeClosed = (sf == pe && sf is FilterExpr && (sf as FilterExpr).IsCompleted);
			if(opts.CanBeClosed)
			{
				// When there are no filter tokens, InitQuery is skipped and CurrentExpr is not
				// set.
				if(qexpr.FilterTks.Count > 0)
				{
					var qp = lead.Provider as ShortMessageRepoBase.QueryProvider;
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

			// When nothing can be listed and the hint asks for a string value, QuoteVal tells the
			// caller to quote the value.
			if(opts.Options.Count == 0)
			{
				if(neededstr == Resources.StringResources.StrValHint)
					opts.QuoteVal = true;
			}
			else
			{
				// Unless the last token opened a group, the parent chain is walked up from the
				// parsed node to the nearest group. If a group is found, ")" is offered to close
				// it.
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
	}
}
