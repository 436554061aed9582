/*
 * Builds a query-filter node for NotificationTaskSchedule entities that translates to LINQ
 * expression trees or SQL. The constructor registers field predicates for EventID, NotificationID,
 * AssignDate and AssignerID, three navigation leads and a UserRef object predicate. Each lead
 * makes GetFilter create a nested filter for the referenced entity on first use. ChainTrans and
 * SqlChainTrans then test the nested filters in the order EventCalendarRef, MemberNotificationRef,
 * UserRef, act on the first non-null one, and fall back to the base class when none is set. In
 * SQL, each reference becomes a join from a column of this table to the ID of the referenced
 * table.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Collections.Generic;

	using GarreLix.RDB.Data.MembershipPlus.Resources;

	public class NotificationTaskScheduleFilter : FilterExpr
	{
		/// <summary>
		/// Entries offered when no unary operator is pending. They are filled once in the
		/// constructor.
		/// </summary>
		private List<PredicateMap> _options;

		
		/// <summary>
		/// Passes false for MemberOpts, so a default instance includes the "(" and "!" entries.
		/// </summary>
		public NotificationTaskScheduleFilter() : this(false) {

		}

		/// <summary>
		/// Nested filters for the three references, each null until GetFilter sees its lead.
		/// Because of the if/else chains, only the first non-null one in declaration order is
		/// translated, even if several were created.
		/// </summary>
		private EventCalendarFilter __EventCalendarRef = null;
		private MemberNotificationFilter __MemberNotificationRef = null;
		private UserFilter __UserRef = null;
		

		protected System.Type EntityType = null;

		/// <summary>
		/// MemberOpts true leaves out the sub-expression and Not entries, so _alterOptions stays
		/// empty for a member-access filter, and MemberAccess records the flag.
		/// </summary>
		public NotificationTaskScheduleFilter(bool MemberOpts) {
			_options = new List<PredicateMap>();
			EntityType =  typeof(NotificationTaskSchedule);
			PredicateMap opt;
StringPredicate o_EventID = new StringPredicate("dbo", "NotificationTaskSchedules"
			, typeof(NotificationTaskSchedule), typeof(System.String), "EventID", "EventID", false, false);
// The GUID keys are compared as strings. xType_ and dbType_ carry the value kind and the SQL
// column type.
o_EventID.xType_ = "GUID";
o_EventID.dbType_ = "UniqueIdentifier NOT NULL";
o_EventID.Parent_ = this;
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "EventID", "EventID", o_EventID);
_options.Add(opt);
StringPredicate o_NotificationID = new StringPredicate("dbo", "NotificationTaskSchedules"
			, typeof(NotificationTaskSchedule), typeof(System.String), "NotificationID", "NotificationID", false, false);
o_NotificationID.xType_ = "GUID";
o_NotificationID.dbType_ = "UniqueIdentifier NOT NULL";
o_NotificationID.Parent_ = this;
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "NotificationID", "NotificationID", o_NotificationID);
_options.Add(opt);
// AssignDate predicates are built with DateTimeKind.Utc.
DateTimePredicate o_AssignDate = new DateTimePredicate("dbo", "NotificationTaskSchedules"
			, typeof(NotificationTaskSchedule), typeof(System.DateTime), "AssignDate", "AssignDate", false, false
				, DateTimeKind.Utc);
o_AssignDate.Parent_ = this;
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "AssignDate", "AssignDate", o_AssignDate);
_options.Add(opt);
// AssignerID is the one field built with true in the first boolean argument and declared
// UniqueIdentifier NULL.
StringPredicate o_AssignerID = new StringPredicate("dbo", "NotificationTaskSchedules"
			, typeof(NotificationTaskSchedule), typeof(System.String), "AssignerID", "AssignerID", true, false);
o_AssignerID.xType_ = "GUID";
o_AssignerID.dbType_ = "UniqueIdentifier NULL";
o_AssignerID.Parent_ = this;
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "AssignerID", "AssignerID", o_AssignerID);
_options.Add(opt);
// Navigation entries with no predicate. Their dotted text is matched by IsParentAccess and
// GetFilter.
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "EventCalendarRefDot", "EventCalendarRef.", null);
_options.Add(opt);
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "MemberNotificationRefDot", "MemberNotificationRef.", null);
_options.Add(opt);
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "UserRefDot", "UserRef.", null);
_options.Add(opt);
// UserRef is also offered as an object predicate on the User type, tied to the AssignerID column
// on both sides of the mapping.
ObjectPredicate o_UserRef = new ObjectPredicate("dbo", "NotificationTaskSchedules"
			, typeof(NotificationTaskSchedule), typeof(User)
			, "UserRef", "UserRef", "AssignerID", "AssignerID", true, false);
o_UserRef.Parent_ = this;
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "UserRef", "UserRef", o_UserRef);
_options.Add(opt);
if (!MemberOpts) {
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "", "(", null);
opt.Description = "Sub-expression";
_options.Add(opt);
};
if(!MemberOpts) {
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "", "!", null);
opt.Description = "Not";
_options.Add(opt);
};
_alterOptions = new List<PredicateMap>();
if(!MemberOpts) {
opt = new PredicateMap("dbo", "NotificationTaskSchedules", "", "(", null);
opt.Description = "Sub-expression";
_alterOptions.Add(opt);
};MemberAccess = MemberOpts;
		}

		protected EventCalendarFilter _EventCalendarRef {
			get {
				return __EventCalendarRef;
			}
			set {
				__EventCalendarRef = value;
			}
		}
		protected MemberNotificationFilter _MemberNotificationRef {
			get {
				return __MemberNotificationRef;
			}
			set {
				__MemberNotificationRef = value;
			}
		}
		protected UserFilter _UserRef {
			get {
				return __UserRef;
			}
			set {
				__UserRef = value;
			}
		}
		public override IExpressionNode CreateNew() {
			return new NotificationTaskScheduleFilter() {EOF = EOF};
		}
		
		public override FilterExpr CreateNew(bool host) {
			return new NotificationTaskScheduleFilter() {IsHost = host, EOF = EOF};
		}
		
		/// <summary>
		/// Returns _alterOptions when childUop is set, or when Uop is set on a non-group node;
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
		
		/// <summary>
		/// True for exactly the three dotted leads that GetFilter can turn into nested filters.
		/// </summary>
		public override bool IsParentAccess(string Lead) {
			return (Lead == "EventCalendarRef."
			|| Lead == "MemberNotificationRef."
			|| Lead == "UserRef.");
		}

		/// <summary>
		/// Each lead creates its nested filter once, links it back through OutterExpr, and returns
		/// the same child on later calls. Unknown leads yield null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead) {
			switch(Lead) {
			case "EventCalendarRef.":
					if(_EventCalendarRef == null)
					{
							_EventCalendarRef = new EventCalendarFilter(true);
							_EventCalendarRef.OutterExpr = this;
						}
						return _EventCalendarRef;
				case "MemberNotificationRef.":
					if(_MemberNotificationRef == null)
					{
							_MemberNotificationRef = new MemberNotificationFilter(true);
							_MemberNotificationRef.OutterExpr = this;
						}
						return _MemberNotificationRef;
				case "UserRef.":
					if(_UserRef == null)
					{
							_UserRef = new UserFilter(true);
							_UserRef.OutterExpr = this;
						}
						return _UserRef;
				default:
					return null;
			}	
		}

		/// <summary>
		/// Each reference is a single object, so the nested filter is output directly against
		/// d.Ref, and against p.Ref when p is given, rather than through Any.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) {
			
					if(_EventCalendarRef != null) {
						if(p != null)
							p = Expression.PropertyOrField(p, "EventCalendarRef");						
						// The nested filter's own text comes back in strexpr and is then
						// overwritten with the wrapped form below, or with an empty string when
						// translatestr is false.
						Expression x = _EventCalendarRef.Output(Expression.PropertyOrField(d, "EventCalendarRef"), p, translatestr, out strexpr);
						strexpr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarRef", null), strexpr)
							: "");
						return x;
					} else if(_MemberNotificationRef != null) {
						if(p != null)
							p = Expression.PropertyOrField(p, "MemberNotificationRef");						
						Expression x = _MemberNotificationRef.Output(Expression.PropertyOrField(d, "MemberNotificationRef"), p, translatestr, out strexpr);
						strexpr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotificationRef", null), strexpr)
							: "");
						return x;
					} else if(_UserRef != null) {
						if(p != null)
							p = Expression.PropertyOrField(p, "UserRef");						
							// The user predicate is joined by AndAlso to a d.UserRef != null test,
							// so it is only evaluated when a user is attached. The two branches
							// above build no such test.
							BinaryExpression xp0 = Expression.NotEqual(	Expression.PropertyOrField(d, "UserRef"), Expression.Constant(null));
						Expression xp1 = _UserRef.Output(Expression.PropertyOrField(d, "UserRef"), p, translatestr, out strexpr);
						var x = Expression.AndAlso(xp0, xp1);
						strexpr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), strexpr)
							: "");
						return x;
					}
					else {
						return base.ChainTrans(d, p , translatestr, out strexpr);
					}
		}

		/// <summary>
		/// Adds a join for the active reference to the join tree, makes it current while the nested
		/// filter emits its SQL, then restores the earlier current ref.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, 
						object entity, bool translatestr, out string expr) {
			if(_EventCalendarRef != null) {
				// Set to false in all three reference branches.
				joins.UniqueRequired = false;

				// The schedule repository becomes the SetRef of the join and is also used to load
				// a missing reference.
				NotificationTaskScheduleRepoBase repobase = (cntx.CurrentDBContext as MembershipPlusRepoBase)
									.CreateNotificationTaskScheduleRepo();
				NotificationTaskSchedule notificationTaskSchedule = entity as NotificationTaskSchedule;
				if(notificationTaskSchedule != null) {
					// If a schedule entity is passed and its EventCalendarRef is not yet loaded,
					// it is loaded through the repository. That object is what the nested ToSql
					// receives.
					if(notificationTaskSchedule.EventCalendarRef == null)
						notificationTaskSchedule.EventCalendarRef = repobase.LoadUpperEventCalendarRef(cntx, notificationTaskSchedule);
					
				};
				
				SetRefInfo refinfo;
				if(joins.CurrentRef == null) {
					// Join pair is EventCalendar.ID to NotificationTaskSchedules.EventID. The
					// lookup by MemberRef at the current level reuses an existing join, and
					// SingleOrDefault throws if two share the key.
					refinfo = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendarRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "EventCalendar",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"EventID"},
							MemberRef = "_EventCalendarRef_"
						};
						joins.RefRoots.Add(refinfo);
						
					}
				} else {
					// Inside an outer join, the new ref becomes a child of CurrentRef and records
					// it as its ParentRef, so its path extends the parent's path.
					refinfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendarRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "EventCalendar",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"EventID"},
							MemberRef = "_EventCalendarRef_"
						};
						joins.CurrentRef.ChildRefs.Add(refinfo);
						refinfo.ParentRef = joins.CurrentRef;
						
					}
				}
					
				// The save-and-restore keeps joins created by the nested filter under this ref,
				// while later siblings return to the previous level.
				var currref = joins.CurrentRef;
				joins.CurrentRef = refinfo;
				refinfo.SetRef = (IJointSet)repobase;

				// Column prefix for nested SQL: the ref path joined with "_", plus a trailing dot.
				sqlexpr.CurrentPath = refinfo.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string xpartstr;
				_EventCalendarRef.ToSql(cntx, rspecs, sqlexpr, joins, notificationTaskSchedule != null ? notificationTaskSchedule.EventCalendarRef : null, translatestr, out xpartstr);
				
				expr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarRef", null), xpartstr)
							: "");
				joins.CurrentRef = currref;
				
			} else if(_MemberNotificationRef != null) {
				joins.UniqueRequired = false;

				NotificationTaskScheduleRepoBase repobase = (cntx.CurrentDBContext as MembershipPlusRepoBase)
									.CreateNotificationTaskScheduleRepo();
				NotificationTaskSchedule notificationTaskSchedule = entity as NotificationTaskSchedule;
				if(notificationTaskSchedule != null) {
					// Loads a missing MemberNotificationRef through the repository before it is
					// handed to the nested ToSql.
					if(notificationTaskSchedule.MemberNotificationRef == null)
						notificationTaskSchedule.MemberNotificationRef = repobase.LoadUpperMemberNotificationRef(cntx, notificationTaskSchedule);
					
				};
				
				SetRefInfo refinfo;
				if(joins.CurrentRef == null) {
					// Join pair is MemberNotifications.ID to
					// NotificationTaskSchedules.NotificationID, keyed in the tree as
					// "_MemberNotificationRef_".
					refinfo = joins.RefRoots.Where(d => d.MemberRef == "_MemberNotificationRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "MemberNotifications",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"NotificationID"},
							MemberRef = "_MemberNotificationRef_"
						};
						joins.RefRoots.Add(refinfo);
						
					}
				} else {
					refinfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberNotificationRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "MemberNotifications",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"NotificationID"},
							MemberRef = "_MemberNotificationRef_"
						};
						joins.CurrentRef.ChildRefs.Add(refinfo);
						refinfo.ParentRef = joins.CurrentRef;
						
					}
				}
					
				var currref = joins.CurrentRef;
				joins.CurrentRef = refinfo;
				refinfo.SetRef = (IJointSet)repobase;

				sqlexpr.CurrentPath = refinfo.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string xpartstr;
				// The nested filter gets the loaded reference when an entity was passed, and null
				// otherwise.
				_MemberNotificationRef.ToSql(cntx, rspecs, sqlexpr, joins, notificationTaskSchedule != null ? notificationTaskSchedule.MemberNotificationRef : null, translatestr, out xpartstr);
				
				expr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotificationRef", null), xpartstr)
							: "");
				joins.CurrentRef = currref;
				
			} else if(_UserRef != null) {
				joins.UniqueRequired = false;

				NotificationTaskScheduleRepoBase repobase = (cntx.CurrentDBContext as MembershipPlusRepoBase)
									.CreateNotificationTaskScheduleRepo();
				NotificationTaskSchedule notificationTaskSchedule = entity as NotificationTaskSchedule;
				if(notificationTaskSchedule != null) {
					// The user is loaded only when AssignerID has a value, because that column can
					// be empty and there may be no user to load.
					if(notificationTaskSchedule.AssignerID != null && notificationTaskSchedule.UserRef == null)
						notificationTaskSchedule.UserRef = repobase.LoadUpperUserRef(cntx, notificationTaskSchedule);
					
				};
				
				SetRefInfo refinfo;
				if(joins.CurrentRef == null) {
					// Join pair is Users.ID to NotificationTaskSchedules.AssignerID, keyed in the
					// tree as "_UserRef_".
					refinfo = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "Users",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"AssignerID"},
							MemberRef = "_UserRef_"
						};
						joins.RefRoots.Add(refinfo);
						
					}
				} else {
					refinfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if(refinfo == null) {
						refinfo = new SetRefInfo() {
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "Users",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "NotificationTaskSchedules",
							CurrKeys_ = new string[] {"AssignerID"},
							MemberRef = "_UserRef_"
						};
						joins.CurrentRef.ChildRefs.Add(refinfo);
						refinfo.ParentRef = joins.CurrentRef;
						
					}
				}
					
				var currref = joins.CurrentRef;
				joins.CurrentRef = refinfo;
				refinfo.SetRef = (IJointSet)repobase;

				sqlexpr.CurrentPath = refinfo.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string xpartstr;
				_UserRef.ToSql(cntx, rspecs, sqlexpr, joins, notificationTaskSchedule != null ? notificationTaskSchedule.UserRef : null, translatestr, out xpartstr);
				
				expr = (translatestr ?
							String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), xpartstr)
							: "");
				// Restores the previous current ref after the nested SQL is written.
				joins.CurrentRef = currref;
				
			} else {
				// No reference filter was chosen, so the base class handles the translation.
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
			}
		}				

	}
}
