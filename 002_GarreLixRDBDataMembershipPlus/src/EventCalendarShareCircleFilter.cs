/*
 * Defines the filter that builds query conditions over EventCalendarShareCircle rows: it offers
 * predicates on AssocTypeID, EventID, ShareDuration and StartDate, plus two leads that step into
 * the referenced EventCalendar and UserAssociationType. Choosing a lead makes GetFilter create and
 * cache a nested member filter, and that cached filter decides how the condition is translated
 * later. ChainTrans turns it into a LINQ member-access expression. SqlChainTrans registers a
 * to-one join in the shared SetRefTree, moves the tree's current reference onto that join while
 * the nested filter emits SQL, then puts the previous reference back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public class EventCalendarShareCircleFilter : FilterExpr
	{
		/// <summary>
		/// Choices offered while the expression is still open; the Options getter swaps in
		/// _alterOptions once a unary operator is attached.
		/// </summary>
		private List<PredicateMap> _options;
		
		public EventCalendarShareCircleFilter(): this(false)
		{
			
		}
		/// <summary>
		/// Nested filters for the two references stay null until GetFilter creates them, and
		/// ChainTrans and SqlChainTrans only take the reference path when one of them is non-null.
		/// </summary>
		private EventCalendarFilter __EventCalendarRef = null;
		private UserAssociationTypeFilter __UserAssociationTypeRef = null;	protected Type	EntityType  =  null;
		public EventCalendarShareCircleFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();			EntityType = typeof(EventCalendarShareCircle);
			PredicateMap command;
			NumericPredicate np;
			// Int32.Parse throws on text that is not an integer, so "42" becomes 42 but "4x" fails
			// rather than matching nothing.
			np = new NumericPredicate("dbo", "EventCalendarShareCircles", typeof(EventCalendarShareCircle), typeof(Int32), "AssocTypeID", "AssocTypeID", false, false, new ValueParser(v => { return Int32.Parse(v); }));
			np.Parent_ = this;
			command = new PredicateMap("dbo","EventCalendarShareCircles","AssocTypeID","AssocTypeID",np);
			_options.Add(command);
			StringPredicate sp;
			sp = new StringPredicate("dbo", "EventCalendarShareCircles", typeof(EventCalendarShareCircle), typeof(String), "EventID", "EventID", false, false);
			// EventID is held as a string, and the GUID xType and dbType tell the predicate how to
			// treat the column.
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo","EventCalendarShareCircles","EventID","EventID",sp);
			_options.Add(command);
			// TryParse turns unparsable text into null instead of throwing; "01:30:00" parses to
			// one hour thirty minutes.
			np = new NumericPredicate("dbo", "EventCalendarShareCircles", typeof(EventCalendarShareCircle), typeof(Nullable<TimeSpan>), "ShareDuration", "ShareDuration", true, true, new ValueParser(v => { TimeSpan tss; if (TimeSpan.TryParse(v, out tss)) return tss; return null; }));
			np.Parent_ = this;
			command = new PredicateMap("dbo","EventCalendarShareCircles","ShareDuration","ShareDuration",np);
			_options.Add(command);
			
			DateTimePredicate dtp;
			// StartDate values are taken as UTC.
			dtp = new DateTimePredicate("dbo", "EventCalendarShareCircles", typeof(EventCalendarShareCircle), typeof(Nullable<DateTime>), "StartDate", "StartDate", true, true, DateTimeKind.Utc);
			dtp.Parent_ = this;
			command = new PredicateMap("dbo","EventCalendarShareCircles","StartDate","StartDate",dtp);
			_options.Add(command);
			// Lead entries carry no predicate; picking one is resolved through IsParentAccess and
			// GetFilter.
			command = new PredicateMap("dbo","EventCalendarShareCircles","EventCalendarRefDot","EventCalendarRef.",null);
			
			_options.Add(command);
			command = new PredicateMap("dbo","EventCalendarShareCircles","UserAssociationTypeRefDot","UserAssociationTypeRef.",null);
			
			_options.Add(command);
			// Sub-expression and negation are offered only at top level, and nested filters built
			// with true leave them out.
			if (!MemberOpts)
			{
				command =  new PredicateMap("dbo", "EventCalendarShareCircles", "", "(",null);
				command.Description = "Sub-expression";
				_options.Add(command);
			}
			
			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "EventCalendarShareCircles", "", "!",null);
				command.Description = "Not";
				_options.Add(command);
			}
			
			// After a unary operator only a sub-expression can follow, and a member-access filter
			// gets an empty list here.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				command =  new PredicateMap("dbo", "EventCalendarShareCircles", "", "(",null);
				command.Description = "Sub-expression";
				_alterOptions.Add(command);
			}
			
			MemberAccess = MemberOpts;
		}
		
		protected EventCalendarFilter _EventCalendarRef
		{
			get { return __EventCalendarRef; }
			set { __EventCalendarRef = value; }
		}
		
		protected UserAssociationTypeFilter _UserAssociationTypeRef
		{
			get { return __UserAssociationTypeRef; }
			set { __UserAssociationTypeRef = value; }
		}
		/// <summary>
		/// Each new node starts with default options and no nested filters, and only EOF is copied.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new EventCalendarShareCircleFilter() { EOF = this.EOF };
		}
		
		public override FilterExpr CreateNew(bool host)
		{
			return new EventCalendarShareCircleFilter() { IsHost = host, EOF = this.EOF };
		}
		
		public override List<PredicateMap> Options
		{
			get
			{
				// && binds tighter than ||, so this reads childUop != null || (Uop != null &&
				// !IsGroup).
				if (childUop != null || Uop != null && !IsGroup) return _alterOptions;
				
				else return _options;
			}
		}
		
		/// <summary>
		/// The strings must match the lead text added in the constructor, trailing dot included.
		/// </summary>
		public override bool IsParentAccess(string Lead)
		{
			return Lead == "EventCalendarRef." || Lead == "UserAssociationTypeRef.";
		}
		
		/// <summary>
		/// A nested filter is built at most once per lead and reused afterwards, and OutterExpr
		/// links it back to this filter; any other lead returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
				case "EventCalendarRef.":
				if (_EventCalendarRef == null)
				{
					_EventCalendarRef = new EventCalendarFilter(true);
					_EventCalendarRef.OutterExpr = this;
				}
				
				return _EventCalendarRef;
				case "UserAssociationTypeRef.":
				if (_UserAssociationTypeRef == null)
				{
					_UserAssociationTypeRef = new UserAssociationTypeFilter(true);
					_UserAssociationTypeRef.OutterExpr = this;
				}
				
				return _UserAssociationTypeRef;
				
			}
			return null;
		}		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			string substr;
			Expression expr;
			// EventCalendarRef is checked first, so if both nested filters exist, only that one is
			// translated and the other is ignored.
			if (_EventCalendarRef != null)
			{
				// The optional second expression p is moved along the same member path as d so
				// that the two stay aligned.
				if(p != null) p = Expression.PropertyOrField(p,"EventCalendarRef");
				expr = _EventCalendarRef.Output(Expression.PropertyOrField(d, "EventCalendarRef"), p, translatestr, out substr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarRef"), substr) : "";
				return expr;
			}
			if (_UserAssociationTypeRef != null)
			{
				if(p != null) p = Expression.PropertyOrField(p,"UserAssociationTypeRef");
				expr = _UserAssociationTypeRef.Output(Expression.PropertyOrField(d, "UserAssociationTypeRef"), p, translatestr, out substr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociationTypeRef"), substr) : "";
				return expr;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		/// <summary>
		/// Mirrors ChainTrans for SQL: at most one reference branch runs, and the base handles
		/// plain column predicates.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if (_EventCalendarRef != null)
			{
				// A share circle has one calendar, so the join adds no duplicate rows and
				// uniqueness is not required.
				joins.UniqueRequired = false;
				EventCalendarShareCircleRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarShareCircleRepo();
				EventCalendarShareCircle st = entity as EventCalendarShareCircle;
				if (st != null)
				{
					// The related calendar is loaded through the repository only when the entity
					// is present and has not loaded it yet.
					if (st.EventCalendarRef == null) st.EventCalendarRef = repo.LoadUpperEventCalendarRef(cntx, st);
				}
				
				SetRefInfo refInfo,refPoint;
				// With no current reference, the join sits at the tree root; otherwise it becomes
				// a child of the reference being translated, which gives nested paths.
				if (joins.CurrentRef == null)
				{
					// The join is looked up by MemberRef before it is created, so repeated
					// conditions on the same reference share one join; SingleOrDefault throws if
					// two entries carry that MemberRef.
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendarRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "EventCalendar";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventCalendarShareCircles";
						// Join condition: EventCalendarShareCircles.EventID equals
						// EventCalendar.ID.
						refInfo.CurrKeys_ = new String[] { "EventID" };
						refInfo.MemberRef = "_EventCalendarRef_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendarRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "EventCalendar";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventCalendarShareCircles";
						refInfo.CurrKeys_ = new String[] { "EventID" };
						refInfo.MemberRef = "_EventCalendarRef_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}
				
				// The current reference is saved so it can be restored after the nested filter
				// runs; without this, later sibling conditions would be placed under this join.
				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				// Column names emitted by the nested filter are prefixed with this join's path,
				// which GetRefPath joins with underscores.
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_EventCalendarRef.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.EventCalendarRef : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarRef"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			// Same steps as above for the association type, joined on AssocTypeID equals
			// UserAssociationTypes.ID.
			if (_UserAssociationTypeRef != null)
			{
				joins.UniqueRequired = false;
				EventCalendarShareCircleRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarShareCircleRepo();
				EventCalendarShareCircle st = entity as EventCalendarShareCircle;
				if (st != null)
				{
					if (st.UserAssociationTypeRef == null) st.UserAssociationTypeRef = repo.LoadUpperUserAssociationTypeRef(cntx, st);
				}
				
				SetRefInfo refInfo,refPoint;
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_UserAssociationTypeRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "UserAssociationTypes";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventCalendarShareCircles";
						refInfo.CurrKeys_ = new String[] { "AssocTypeID" };
						refInfo.MemberRef = "_UserAssociationTypeRef_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssociationTypeRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "UserAssociationTypes";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "EventCalendarShareCircles";
						refInfo.CurrKeys_ = new String[] { "AssocTypeID" };
						refInfo.MemberRef = "_UserAssociationTypeRef_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}
				
				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserAssociationTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.UserAssociationTypeRef : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociationTypeRef"), expr) : "";
				// Restores the tree position saved before the nested translation.
				joins.CurrentRef = refPoint;
				return;
			}
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
