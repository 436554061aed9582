/*
 * Defines the filter that builds query conditions over EventType rows: it offers predicates on ID
 * and EventTypeName and an "EventCalendar." lead into the collection of calendars that point back
 * to the type. The lead makes GetFilter cache a nested EventCalendar filter. ChainTrans wraps that
 * nested condition in an Any call over the collection, so a type matches when at least one of its
 * calendars does. SqlChainTrans registers a one-to-many join in the shared SetRefTree, and while
 * the nested filter writes its SQL, that join is the tree's current reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public class EventTypeFilter : FilterExpr
	{
		/// <summary>
		/// Holds the choices offered while the expression is open, and the Options getter replaces
		/// them with _alterOptions after a unary operator.
		/// </summary>
		private List<PredicateMap> _options;
		
		public EventTypeFilter(): this(false)
		{
			
		}
		/// <summary>
		/// Stays null until the "EventCalendar." lead is chosen, and while it is null ChainTrans
		/// and SqlChainTrans fall through to the base class.
		/// </summary>
		private EventCalendarFilter __EventCalendar = null;	protected Type	EntityType  =  null;
		public EventTypeFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();			EntityType = typeof(EventType);
			PredicateMap command;
			NumericPredicate np;
			// Int32.Parse throws when the text is not an integer.
			np = new NumericPredicate("dbo", "EventTypes", typeof(EventType), typeof(Int32), "ID", "ID", false, false, new ValueParser(v => { return Int32.Parse(v); }));
			np.Parent_ = this;
			command = new PredicateMap("dbo","EventTypes","ID","ID",np);
			_options.Add(command);
			StringPredicate sp;
			sp = new StringPredicate("dbo", "EventTypes", typeof(EventType), typeof(String), "EventTypeName", "EventTypeName", false, false);
			sp.xType_ = "String";
			sp.dbType_ = "NVarChar";
			sp.Parent_ = this;
			command = new PredicateMap("dbo","EventTypes","EventTypeName","EventTypeName",sp);
			_options.Add(command);
			// This lead has no predicate of its own, and GetFilter resolves it to the nested
			// calendar filter.
			command = new PredicateMap("dbo","EventTypes","EventCalendarDot","EventCalendar.",null);
			
			_options.Add(command);
			// Negation and sub-expressions are offered only to top-level filters, not to nested
			// ones built with true.
			if (!MemberOpts)
			{
				command =  new PredicateMap("dbo", "EventTypes", "", "(",null);
				command.Description = "Sub-expression";
				_options.Add(command);
			}
			
			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "EventTypes", "", "!",null);
				command.Description = "Not";
				_options.Add(command);
			}
			
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				command =  new PredicateMap("dbo", "EventTypes", "", "(",null);
				command.Description = "Sub-expression";
				_alterOptions.Add(command);
			}
			
			MemberAccess = MemberOpts;
		}
		
		protected EventCalendarFilter _EventCalendar
		{
			get { return __EventCalendar; }
			set { __EventCalendar = value; }
		}
		public override IExpressionNode CreateNew()
		{
			return new EventTypeFilter() { EOF = this.EOF };
		}
		
		public override FilterExpr CreateNew(bool host)
		{
			return new EventTypeFilter() { IsHost = host, EOF = this.EOF };
		}
		
		public override List<PredicateMap> Options
		{
			get
			{
				// Reads as childUop != null || (Uop != null && !IsGroup), because && binds
				// tighter.
				if (childUop != null || Uop != null && !IsGroup) return _alterOptions;
				
				else return _options;
			}
		}
		
		public override bool IsParentAccess(string Lead)
		{
			return Lead == "EventCalendar.";
		}
		
		/// <summary>
		/// The nested filter is created once and reused, with OutterExpr pointing back here;
		/// unknown leads return null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
				case "EventCalendar.":
				if (_EventCalendar == null)
				{
					_EventCalendar = new EventCalendarFilter(true);
					_EventCalendar.OutterExpr = this;
				}
				
				return _EventCalendar;
				
			}
			return null;
		}		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			// The condition becomes Any(EventCalendarEnum, x => nested condition), which is true
			// when at least one related calendar satisfies it and false for an empty collection.
			if (_EventCalendar != null)
			{
				if(p != null) p = Expression.PropertyOrField(p,"EventCalendarEnum");
				MemberExpression pathpoint = Expression.PropertyOrField(d, "EventCalendarEnum");
				// If the collection type implements an interface named IQueryable, Queryable.Any
				// is used so the query stays translatable; otherwise Enumerable.Any is used.
				bool queryexpr = pathpoint.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
				string substr;
				ParameterExpression param = Expression.Parameter(typeof(EventCalendar), "x");
				// The nested filter works on the lambda parameter x, so no outer p is passed down.
				Expression body = _EventCalendar.Output(param, null, translatestr, out substr);
				LambdaExpression LF = Expression.Lambda<Func<EventCalendar, bool>>(body,param);
				// When p is given, it replaces the member path on d as the collection to iterate.
				Expression iteratorpath = p == null ? pathpoint : p;
				var sers = (queryexpr) ? typeof(Queryable).GetMethods() : typeof(Enumerable).GetMethods();
				// Picks the two-argument generic Any whose first parameter is IQueryable<> or
				// IEnumerable<> and whose second is Expression<> or Func<,>; Single throws unless
				// exactly one overload matches.
				MethodInfo anyMethod = sers.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod 
					&& m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType
					&& m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == (queryexpr?typeof(IQueryable<>):typeof(IEnumerable<>))
					&& m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == (queryexpr?typeof(Expression<>):typeof(Func<,>))
				).Single().MakeGenericMethod(new Type[] { typeof(EventCalendar) });
				MethodCallExpression LCallInner;
				
				LCallInner = Expression.Call(null, anyMethod, iteratorpath, LF);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), substr) : "";
				return LCallInner;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if (_EventCalendar != null)
			{
				// A one-to-many join can repeat an EventType row once for each matching calendar,
				// so uniqueness is required.
				joins.UniqueRequired = true;
				EventTypeRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventTypeRepo();
				EventType st = entity as EventType;
				if (st != null)
				{
					// The entity's calendar collection is cleared and no entity is handed to the
					// nested filter, because one row cannot stand in for the whole collection.
					st.EventCalendars = null;
				}
				
				SetRefInfo refInfo,refPoint;
				if (joins.CurrentRef == null)
				{
					// The join is found or created by MemberRef at the root or under the current
					// reference, so repeated conditions reuse one join.
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "EventCalendar";
						// Join condition: EventCalendar.EventTypeID equals EventTypes.ID, from the
						// child table back to this one.
						refInfo.JointKeys_ = new String[] { "EventTypeID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventTypes";
						refInfo.CurrKeys_ = new String[] { "ID" };
						refInfo.MemberRef = "_EventCalendar_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "EventCalendar";
						refInfo.JointKeys_ = new String[] { "EventTypeID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventTypes";
						refInfo.CurrKeys_ = new String[] { "ID" };
						refInfo.MemberRef = "_EventCalendar_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}
				
				// The current reference is swapped for the duration of the nested translation and
				// restored afterwards, so later conditions are not placed under this join.
				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				// Column names from the nested filter get this join's underscore-joined path as a
				// prefix.
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_EventCalendar.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
