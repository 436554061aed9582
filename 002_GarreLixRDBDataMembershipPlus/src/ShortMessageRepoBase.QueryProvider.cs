/*
 * Holds the query state shared by the ShortMessage query providers and builds the keyset predicate
 * that picks the items after a given last item. GenSeqPredicates parses the filter text for
 * lastItem and the sort keys into a ShortMessageFilter. It outputs that as a lambda over the
 * parameter d, with lastItem as a constant, compiles it, and caches expression, delegate,
 * parameter and parser node in SeqFilters. GetEntityProperty maps a property name to text for the
 * last item's value: either a member reference through lastItem or a literal for dates and null
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		/// <summary>
		/// Shared query state of the ShortMessage sort providers: source, key lists, filters and the
		/// keyset-paging predicate. The property lookup by sort node and the filter caches are in
		/// ShortMessageRepoBase.cs.
		/// </summary>
		public abstract partial class QueryProvider : QueryProviderBase
		{
			public IEnumerable<ShortMessage> Source {get;set;}
			
			public QueryProvider()
			{
			}
			
			public abstract IEnumerable<ShortMessage> GenQuery(CallContext cntx,ShortMessage lastItem,out bool suc);
			/// <summary>
			/// Each call returns a new ShortMessageFilter, so every parse gets its own root node;
			/// GenSeqPredicates caches that node per entry.
			/// </summary>
			public override IExpressionNode CreateParser()
			{
				return new ShortMessageFilter();
			}
			
			protected string[] _keys = null;
			protected SortToken[] _skeys = null;
			
			protected System.Linq.Expressions.ParameterExpression curr_lambda_para = null;
			protected IExpressionNode LocalFilterExpr = null;
			
			public IExpressionNode CurrFilterExpr = null;
			/// <summary>
			/// _currFilter and _currFilter0 hold one filter twice: as an expression tree and as its
			/// compiled delegate.
			/// </summary>
			protected Expression<Func<ShortMessage,bool>> _currFilter = null;
			protected Func<ShortMessage,bool> _currFilter0 = null;
			public string FilterExprCode = "";
			
			
			protected virtual IExpressionNode GenSeqPredicates(CallContext cntx,ShortMessage lastItem,string[] Keys,System.Linq.Expressions.ParameterExpression d,out Expression<Func<ShortMessage,bool>> pred,out Func<ShortMessage,bool> pred0,out bool suc)
			{
				suc = true;
				pred = null;
				pred0 = null;
				IExpressionNode NextExpr = null;
				// With no lastItem there is nothing to page after, so the method returns null with
				// suc true and both predicates null.
				if(lastItem != null)
				{
					string filterstr = GetSeqFilterExpression(cntx,lastItem,Keys,out suc);
					
					if(!suc)
						return null;
					// The key pairs the last item's ID with the filter text. For example, ID "7"
					// and text T give "7_(T)", so a different last item or a different key set
					// misses the cache.
					string filterkey = lastItem.ID+"_("+filterstr+")";
					ArrayList t = null;
					// The lock covers lookup and update together. The entry is rebuilt when it is
					// missing or when its stored parameter (slot 2) is not d, because a lambda
					// built over another ParameterExpression would not bind to d.
					lock(SeqFilters)
					if(!SeqFilters.TryGetValue(filterkey,out t)
					   || (t[2] as System.Linq.Expressions.ParameterExpression) != d)
					{
						IExpressionNode pe = CreateParser();
						IExpressionNode rexpr = ParseBlock(pe,filterstr);
						// The parse succeeds only when ParseBlock hands back the same root node it
						// was given; any other result sets suc false and the method returns null.
						if(rexpr != null && pe == rexpr)
						{
							// lastItem goes in as a constant, the second argument of Output next
							// to d, so the predicate can compare each candidate with the last
							// item's values.
							var cn = System.Linq.Expressions.Expression.Constant(lastItem);
							string exprbody;
							var exprb = rexpr.Output(d,cn,false,out exprbody);
							pred = System.Linq.Expressions.Expression.Lambda<Func<ShortMessage,bool>>(exprb,new System.Linq.Expressions.ParameterExpression[]{d});
							pred0 = pred.Compile();
							
							// A new entry clears SeqFilters first, so this path keeps one cached
							// entry at a time. An existing entry with a different parameter is
							// overwritten in place. Slots are: 0 expression, 1 compiled delegate,
							// 2 parameter, 3 parser node.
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
						// Cache hit: the stored expression, delegate and parser node are reused
						// without parsing or compiling again.
						pred = (t[0] as Expression<Func<ShortMessage,bool>>);
						pred0 = (t[1] as Func<ShortMessage,bool>);
						NextExpr = (t[3] as IExpressionNode);
					}
					return NextExpr;
				}
				else
					return null;
			}
			
			/// <summary>
			/// Returns text standing for one property of the last item. Members come back as
			/// "lastItem."+Path+name with expr true. Every known name sets term true, and steps is
			/// left unchanged.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx,object item,string Name,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				expr = true;
				suc = true;
				
				var itm = GetItem(item,false);
				
				switch(Name)
				{
					case "ID":
					{
						term = true;
						return "lastItem."+Path+"ID";
					}
					// Dates are written out as values rather than references: format yyyy-MM-dd
					// HH:mm:ss.fff in invariant culture plus " Utc", with expr false.
					case "CreatedDate":
					{
						expr = false;
						term = true;
						return itm.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "MsgText":
					{
						term = true;
						return "lastItem."+Path+"MsgText";
					}
					case "LastModified":
					{
						expr = false;
						term = true;
						// An unset nullable date gives the literal "null" instead of a formatted
						// value.
						if(!itm.LastModified.HasValue)
							return "null";
						return itm.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "MsgDataLastModified":
					{
						expr = false;
						term = true;
						if(!itm.MsgDataLastModified.HasValue)
							return "null";
						return itm.MsgDataLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff",System.Globalization.CultureInfo.InvariantCulture) + " Utc";
					}
					case "MsgDataLink":
					{
						term = true;
						// A null reference-type member also becomes the literal "null" with expr
						// false; only non-null values are referenced through lastItem.
						if(itm.MsgDataLink == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"MsgDataLink";
					}
					case "MsgDataMime":
					{
						term = true;
						if(itm.MsgDataMime == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"MsgDataMime";
					}
					case "MsgTitle":
					{
						term = true;
						if(itm.MsgTitle == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"MsgTitle";
					}
					case "ApplicationID":
					{
						term = true;
						return "lastItem."+Path+"ApplicationID";
					}
					case "FromID":
					{
						term = true;
						return "lastItem."+Path+"FromID";
					}
					case "TypeID":
					{
						term = true;
						return "lastItem."+Path+"TypeID";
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
					case "ReplyToID":
					{
						term = true;
						if(itm.ReplyToID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"ReplyToID";
					}
					case "ToID":
					{
						term = true;
						if(itm.ToID == null)
						{
							expr = false;
							return "null";
						}
						return "lastItem."+Path+"ToID";
					}
				}
				// A name not matched above fails with suc false and an empty string.
				suc = false;
				return "";
			}
			
			/// <summary>
			/// Delegates to the overload that takes the SortToken plus a flag, passing true.
			/// </summary>
			public override string GetEntityProperty(CallContext cntx,object item,SortToken Node,ref int steps,ref bool term,out bool expr,out bool suc)
			{
				return GetEntityProperty(cntx,item,Node,true,ref steps,ref term,out expr,out suc);
			}
		}
	}
}
