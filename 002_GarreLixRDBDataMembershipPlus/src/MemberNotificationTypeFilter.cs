/*
 * Builds a query-filter node for MemberNotificationType entities that can be turned into a LINQ
 * expression tree or a SQL fragment. The constructor registers the selectable entries: ID,
 * TypeName, a "MemberNotification." navigation lead and, unless built for member access, grouping
 * and negation entries. When the "MemberNotification." lead is chosen, GetFilter creates one
 * nested MemberNotificationFilter on first use and links it back through OutterExpr. Once that
 * nested filter exists, ChainTrans and SqlChainTrans translate through it into the
 * MemberNotifications collection instead of calling the base class.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Linq.Expressions;
	using System.Collections.Generic;

	using GarreLix.RDB.Data.MembershipPlus.Resources;

	public class MemberNotificationTypeFilter : FilterExpr
	{
		/// <summary>
		/// Entries offered when no unary operator is pending. They are filled once in the
		/// constructor and returned by Options in the other case.
		/// </summary>
		private List<PredicateMap> _options;

		
		/// <summary>
		/// Passes false for MemberOpts, so a default instance gets the full option set, including
		/// the "(" and "!" entries.
		/// </summary>
		public MemberNotificationTypeFilter() : this(false) {

		}

		/// <summary>
		/// Nested filter for the MemberNotification collection. It stays null until GetFilter
		/// receives its lead, and being non-null is what switches ChainTrans and SqlChainTrans to
		/// the collection branch.
		/// </summary>
		private MemberNotificationFilter __MemberNotification = null;
		

		protected System.Type EntityType = null;

		/// <summary>
		/// MemberOpts true marks a filter reached through a parent's member lead. In that case the
		/// sub-expression and Not entries are left out of both lists, so _alterOptions stays empty,
		/// and MemberAccess records the flag.
		/// </summary>
		public MemberNotificationTypeFilter(bool MemberOpts) {
			_options = new List<PredicateMap>();
			EntityType =  typeof(MemberNotificationType);
			PredicateMap opt;
// ID values arrive as text and the converter parses them with Int32.Parse, so non-numeric input
// such as "12a" throws FormatException.
NumericPredicate o_ID = new NumericPredicate("dbo", "MemberNotificationTypes"
			, typeof(MemberNotificationType), typeof(int), "ID", "ID", false, false
				, (v) => {return (Object)Int32.Parse(v);});
o_ID.Parent_ = this;
opt = new PredicateMap("dbo", "MemberNotificationTypes", "ID", "ID", o_ID);
_options.Add(opt);
StringPredicate o_TypeName = new StringPredicate("dbo", "MemberNotificationTypes"
			, typeof(MemberNotificationType), typeof(System.String), "TypeName", "TypeName", false, false);
o_TypeName.xType_ = "String";
o_TypeName.dbType_ = "NVarChar";
o_TypeName.Parent_ = this;
opt = new PredicateMap("dbo", "MemberNotificationTypes", "TypeName", "TypeName", o_TypeName);
_options.Add(opt);
// This entry has no predicate. Its text "MemberNotification." is matched by IsParentAccess and
// GetFilter rather than used as a value comparison.
opt = new PredicateMap("dbo", "MemberNotificationTypes", "MemberNotificationDot", "MemberNotification.", null);
_options.Add(opt);
if (!MemberOpts) {
opt = new PredicateMap("dbo", "MemberNotificationTypes", "", "(", null);
opt.Description = "Sub-expression";
_options.Add(opt);
};
if(!MemberOpts) {
opt = new PredicateMap("dbo", "MemberNotificationTypes", "", "!", null);
opt.Description = "Not";
_options.Add(opt);
};
// List used after a unary operator. With MemberOpts false it holds just the "(" sub-expression
// entry.
_alterOptions = new List<PredicateMap>();
if(!MemberOpts) {
opt = new PredicateMap("dbo", "MemberNotificationTypes", "", "(", null);
opt.Description = "Sub-expression";
_alterOptions.Add(opt);
};MemberAccess = MemberOpts;
		}

		protected MemberNotificationFilter _MemberNotification {
			get {
				return __MemberNotification;
			}
			set {
				__MemberNotification = value;
			}
		}
		/// <summary>
		/// Copies EOF into a fresh default (non-member) instance.
		/// </summary>
		public override IExpressionNode CreateNew() {
			return new MemberNotificationTypeFilter() {EOF = EOF};
		}
		
		public override FilterExpr CreateNew(bool host) {
			return new MemberNotificationTypeFilter() {IsHost = host, EOF = EOF};
		}
		
		/// <summary>
		/// Returns _alterOptions when childUop is set, or when Uop is set and IsGroup is false;
		/// otherwise it returns the full list.
		/// </summary>
		public override List<PredicateMap> Options {
			get {
				if(childUop != null || (Uop != null && !IsGroup))
					return _alterOptions;
				else
					return _options;
			}
		}
		
		public override bool IsParentAccess(string Lead) {
			return (Lead == "MemberNotification.");
		}

		/// <summary>
		/// Creates the nested filter once and returns the same child on later calls, so all
		/// criteria after the lead gather in one node. Any other lead yields null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead) {
			switch(Lead) {
			case "MemberNotification.":
					if(_MemberNotification == null)
					{
							_MemberNotification = new MemberNotificationFilter(true);
							_MemberNotification.OutterExpr = this;
						}
						return _MemberNotification;
				default:
					return null;
			}	
		}

		/// <summary>
		/// Builds MemberNotificationEnum.Any(x =&gt; nested predicate) on d. When p is given, it is
		/// redirected to the same member and used as the source of Any in place of d's member.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) {
			
					if(_MemberNotification != null) {
						if(p != null)
							p = Expression.PropertyOrField(p, "MemberNotificationEnum");
						Expression x = null;
						MemberExpression member = Expression.PropertyOrField(d, "MemberNotificationEnum");
						// Chooses Queryable.Any when the member's type implements an interface
						// named IQueryable, otherwise Enumerable.Any. The overload search must
						// match exactly one method, or Single throws.
						bool isquery = (member.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any());

						string xpartexpr;
						var xp = Expression.Parameter(typeof(Data.MembershipPlus.MemberNotification), "x");
						// The nested filter is output against a fresh element parameter x, not
						// against d, because it describes one item of the collection.
						x = _MemberNotification.Output(xp, null, translatestr, out xpartexpr);

						var lambdax = Expression.Lambda<Func<Data.MembershipPlus.MemberNotification,bool>>(x, xp);
						Expression l = (p == null ? member : p);
						
					var methods = (!isquery ? typeof(System.Linq.Enumerable).GetMethods() : typeof(System.Linq.Queryable).GetMethods());
					var afn = (!isquery ? 
						methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && 
						            m.IsGenericMethod && 
						            m.GetParameters()[0].ParameterType.IsGenericType &&
						            m.GetParameters()[1].ParameterType.IsGenericType &&
						            m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>) && 
						            m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(System.Func<,>)
						).Single().MakeGenericMethod(typeof(Data.MembershipPlus.MemberNotification)) :
						methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && 
						            m.IsGenericMethod && 
						            m.GetParameters()[0].ParameterType.IsGenericType &&
						            m.GetParameters()[1].ParameterType.IsGenericType &&
						            m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(System.Linq.IQueryable<>) && 
						            m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(System.Linq.Expressions.Expression<>)
						).Single().MakeGenericMethod(typeof(Data.MembershipPlus.MemberNotification)));			        
					
						var anyc = Expression.Call(null, afn, l, lambdax);
						// Empty when translatestr is false. Otherwise the nested text is wrapped
						// in MemberAccessFmt together with the localized member name.
						strexpr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification", null), xpartexpr)
							: "");
						return anyc;
					}
					else {
						return base.ChainTrans(d, p , translatestr, out strexpr);
					}
		}

		/// <summary>
		/// Adds a join from MemberNotificationTypes.ID to MemberNotifications.TypeID to the join
		/// tree. It moves the tree's current position onto that join while the nested filter writes
		/// its SQL, then restores the previous position.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, 
						object entity, bool translatestr, out string expr) {
			if(_MemberNotification != null) {
				// Set to true for this join into the MemberNotifications collection.
				joins.UniqueRequired = true;

				MemberNotificationTypeRepoBase repobase = (cntx.CurrentDBContext as MembershipPlusRepoBase)
									.CreateMemberNotificationTypeRepo();
				MemberNotificationType memberNotificationType = entity as MemberNotificationType;
				if(memberNotificationType != null) {
					// Clears the passed entity's MemberNotifications; the nested ToSql below is
					// given null instead of an entity.
					memberNotificationType.MemberNotifications = null;
					
				};
				
				SetRefInfo refinfo;
				// Top-level joins are looked up among RefRoots, and nested ones among the current
				// ref's ChildRefs, keyed by MemberRef. A repeated path therefore reuses its join,
				// and SingleOrDefault throws if two share the key.
				if(joins.CurrentRef == null) {
					refinfo = joins.RefRoots.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "MemberNotifications",
							JointKeys_ = new string[] {"TypeID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "MemberNotificationTypes",
							CurrKeys_ = new string[] {"ID"},
							MemberRef = "_MemberNotification_"
						};
						joins.RefRoots.Add(refinfo);
						
					}
				} else {
					refinfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "MemberNotifications",
							JointKeys_ = new string[] {"TypeID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "MemberNotificationTypes",
							CurrKeys_ = new string[] {"ID"},
							MemberRef = "_MemberNotification_"
						};
						joins.CurrentRef.ChildRefs.Add(refinfo);
						refinfo.ParentRef = joins.CurrentRef;
						
					}
				}
					
				// CurrentRef is saved before the nested call and restored after it. Joins the
				// child creates then hang under this ref, and the next sibling starts again from
				// the earlier level.
				var currref = joins.CurrentRef;
				joins.CurrentRef = refinfo;
				refinfo.SetRef = (IJointSet)repobase;

				// Column prefix for the nested SQL: the ref path joined with "_", plus a trailing
				// dot.
				sqlexpr.CurrentPath = refinfo.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string xpartstr;
				_MemberNotification.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out xpartstr);
				
				expr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification", null), xpartstr)
							: "");
				joins.CurrentRef = currref;
				
			} else {
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
			}
		}				

	}
}
