/*
 * Builds filters over EventCalendar records and turns them into either LINQ expression trees or
 * SQL. The constructor registers one predicate entry per column, plus "…Dot" entries that step
 * into related entities, and Options hands either that list or a reduced alternate list to
 * whatever is assembling the filter. Picking a lead such as "User_UserID." makes GetFilter create
 * a child filter for the related type and keep it in a backing field. The child stored there then
 * drives both translators: ChainTrans guards single references with a null test and wraps
 * collections in an Any call. SqlChainTrans adds a join node to the SetRefTree, lets the child
 * emit its SQL under that node, then restores the previous node. In both translators the first
 * non-null child, in the fixed order they are checked, decides the result, and the base class
 * handles a filter that has no child.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using System.Reflection;
using System.Data;
using System.Linq.Expressions;



namespace GarreLix.RDB.Data.MembershipPlus
{
    // derived specialized filer
    public class EventCalendarFilter : FilterExpr
    {
        /// <summary>
        /// Entries offered when a fresh term is being chosen. The constructor fills this list once,
        /// and the Options getter returns it unless a unary operator is pending.
        /// </summary>
        private List<PredicateMap> _options;

        /// <summary>
        /// Builds the top-level variant (MemberOpts false), which also offers the "("
        /// sub-expression and "!" negation entries. Both CreateNew overloads go through this
        /// constructor.
        /// </summary>
        public EventCalendarFilter() : this(false)
        {
        }

        /// <summary>
        /// GetFilter builds child filters with true, and in this class that setting drops the "("
        /// and "!" entries. A filter reached through member access therefore offers only column and
        /// navigation entries. The flag is also stored in MemberAccess at the end.
        /// </summary>
        public EventCalendarFilter(bool MemberOpts) : base()
        {
            _options = new List<PredicateMap>();

            // Records the entity type this filter targets, in the protected field declared further
            // down.
            EntityType = typeof(EventCalendar);

            
            // One variable is reused for every entry; each PredicateMap is added to its list right
            // after it is built, so the list order follows the order of the code below.
            PredicateMap opt;
                        // The two trailing booleans are false/false here and for CreateDate,
                        // EventDuration, StartDate and Title. Every later column passes true for
                        // the first flag. EventTypeID is the only entry that passes true for the
                        // second flag.
                        StringPredicate _ID =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "ID", "ID", false, false);
            // ID is matched through a string predicate; xType_ and dbType_ carry the column's GUID
            // and non-null uniqueidentifier typing as plain strings alongside it.
            _ID.xType_ = "GUID";
            _ID.dbType_ = "UniqueIdentifier NOT NULL";
            // Each predicate gets Parent_ pointing back to this filter before it is wrapped in its
            // map entry.
            _ID.Parent_ = this;
                        // The map entry pairs schema, table, a key name and the token the user
                        // sees with the predicate; for plain columns the key and the token are the
                        // same string.
                        opt = new PredicateMap( "dbo", "EventCalendar", "ID", "ID", _ID );
                        _options.Add(opt);
            
            
            // Both date columns pass DateTimeKind.Utc to their predicates; StartDate below is set
            // up the same way.
            DateTimePredicate _CreateDate = new DateTimePredicate( "dbo", "EventCalendar", typeof(EventCalendar), typeof(System.DateTime), "CreateDate", "CreateDate", false, false, DateTimeKind.Utc);
            _CreateDate.Parent_ = this;
            opt = new PredicateMap( "dbo", "EventCalendar", "CreateDate", "CreateDate", _CreateDate );
            _options.Add(opt);
            
            // The TimeSpan column goes through NumericPredicate with a converter built on
            // TimeSpan.Parse. For example, "01:30:00" becomes 1 hour 30 minutes, while text Parse
            // cannot read throws a FormatException instead of yielding null.
            NumericPredicate _EventDuration =  new NumericPredicate( "dbo", "EventCalendar", typeof(EventCalendar), typeof(System.TimeSpan), "EventDuration", "EventDuration", false, false, v => TimeSpan.Parse(v));
            _EventDuration.Parent_ = this;
            opt = new PredicateMap( "dbo", "EventCalendar", "EventDuration", "EventDuration", _EventDuration );
            _options.Add(opt);
            
            
            DateTimePredicate _StartDate = new DateTimePredicate( "dbo", "EventCalendar", typeof(EventCalendar), typeof(System.DateTime), "StartDate", "StartDate", false, false, DateTimeKind.Utc);
            _StartDate.Parent_ = this;
            opt = new PredicateMap( "dbo", "EventCalendar", "StartDate", "StartDate", _StartDate );
            _options.Add(opt);
            
                        // Title, Description and SubTitle are all string predicates carrying
                        // "String"/"NVarChar" metadata; only Title passes false as the first flag.
                        StringPredicate _Title =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "Title", "Title", false, false);
            _Title.xType_ = "String";
            _Title.dbType_ = "NVarChar";
            _Title.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "Title", "Title", _Title );
                        _options.Add(opt);
            
                        StringPredicate _Description =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "Description", "Description", true, false);
            _Description.xType_ = "String";
            _Description.dbType_ = "NVarChar";
            _Description.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "Description", "Description", _Description );
                        _options.Add(opt);
            
            // EventStatus is limited to the four listed string values through a discrete-value
            // predicate, rather than a free-form string predicate like the other text columns.
            DiscreteValuePredicate<System.String> _EventStatus = new DiscreteValuePredicate<System.String>("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "EventStatus", "EventStatus", true, false, new string[] {
                "Booked",
                
                "Allocated",
                
                "Finished",
                
                "Closed",
                
                }, true);
            // A second StringPredicate over the same EventStatus column is attached as ValueFilter
            // and given the same String/NVarChar metadata as the other text columns.
            _EventStatus.ValueFilter = new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "EventStatus", "EventStatus", true, false);
            (_EventStatus.ValueFilter as StringPredicate).xType_ = "String";
            (_EventStatus.ValueFilter as StringPredicate).dbType_ = "NVarChar";

            _EventStatus.Parent_ = this;
            // The map entry wraps the discrete predicate itself, not its ValueFilter.
            opt = new PredicateMap( "dbo", "EventCalendar", "EventStatus", "EventStatus", _EventStatus );
            _options.Add(opt);
            
                        StringPredicate _SubTitle =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "SubTitle", "SubTitle", true, false);
            _SubTitle.xType_ = "String";
            _SubTitle.dbType_ = "NVarChar";
            _SubTitle.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "SubTitle", "SubTitle", _SubTitle );
                        _options.Add(opt);
            
                        // ApplicationID, CreatedUserID, GroupID and UserID are nullable GUID key
                        // columns. Each is later named as the key column of an ObjectPredicate
                        // navigation entry.
                        StringPredicate _ApplicationID =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "ApplicationID", "ApplicationID", true, false);
            _ApplicationID.xType_ = "GUID";
            _ApplicationID.dbType_ = "UniqueIdentifier NULL";
            _ApplicationID.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "ApplicationID", "ApplicationID", _ApplicationID );
                        _options.Add(opt);
            
                        StringPredicate _CreatedUserID =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "CreatedUserID", "CreatedUserID", true, false);
            _CreatedUserID.xType_ = "GUID";
            _CreatedUserID.dbType_ = "UniqueIdentifier NULL";
            _CreatedUserID.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "CreatedUserID", "CreatedUserID", _CreatedUserID );
                        _options.Add(opt);
            
            // The converter uses int.TryParse: "42" gives 42, while "abc" or an empty string gives
            // null (default(int?)) instead of throwing. The column's CLR type is Nullable<Int32>
            // to match.
            NumericPredicate _EventTypeID =  new NumericPredicate( "dbo", "EventCalendar", typeof(EventCalendar), typeof(System.Nullable<System.Int32>), "EventTypeID", "EventTypeID", true, true, v => { int r; if (int.TryParse(v, out r) ) return r; return default(int?); });
            _EventTypeID.Parent_ = this;
            opt = new PredicateMap( "dbo", "EventCalendar", "EventTypeID", "EventTypeID", _EventTypeID );
            _options.Add(opt);
            
                        StringPredicate _GroupID =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "GroupID", "GroupID", true, false);
            _GroupID.xType_ = "GUID";
            _GroupID.dbType_ = "UniqueIdentifier NULL";
            _GroupID.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "GroupID", "GroupID", _GroupID );
                        _options.Add(opt);
            
                        StringPredicate _UserID =  new StringPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(System.String), "UserID", "UserID", true, false);
            _UserID.xType_ = "GUID";
            _UserID.dbType_ = "UniqueIdentifier NULL";
            _UserID.Parent_ = this;
                        opt = new PredicateMap( "dbo", "EventCalendar", "UserID", "UserID", _UserID );
                        _options.Add(opt);
            
            
            // Each single-reference navigation gets two entries. The "…Dot" entry has a null
            // predicate and a token ending in ".", which is the lead that IsParentAccess accepts
            // and GetFilter opens. The second entry holds an ObjectPredicate for the reference
            // itself.
            opt = new PredicateMap("dbo", "EventCalendar", "Application_RefDot", "Application_Ref.", null);
            _options.Add(opt);

            // The ObjectPredicate names the target type Application_ and pairs the navigation
            // Application_Ref with its key column ApplicationID.
            ObjectPredicate _Application_Ref =  new ObjectPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(Application_), "Application_Ref", "Application_Ref", "ApplicationID", "ApplicationID", true, false);
            _Application_Ref.Parent_ = this;
            opt = new PredicateMap("dbo", "EventCalendar", "Application_Ref", "Application_Ref", _Application_Ref);
            _options.Add(opt);
            
            
            // Same pair for EventTypeRef, keyed by EventTypeID.
            opt = new PredicateMap("dbo", "EventCalendar", "EventTypeRefDot", "EventTypeRef.", null);
            _options.Add(opt);

            // Targets EventType through the EventTypeID key column.
            ObjectPredicate _EventTypeRef =  new ObjectPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(EventType), "EventTypeRef", "EventTypeRef", "EventTypeID", "EventTypeID", true, false);
            _EventTypeRef.Parent_ = this;
            opt = new PredicateMap("dbo", "EventCalendar", "EventTypeRef", "EventTypeRef", _EventTypeRef);
            _options.Add(opt);
            
            
            // Same pair for UserGroupRef; its key column is GroupID, not a column named after the
            // navigation.
            opt = new PredicateMap("dbo", "EventCalendar", "UserGroupRefDot", "UserGroupRef.", null);
            _options.Add(opt);

            ObjectPredicate _UserGroupRef =  new ObjectPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(UserGroup), "UserGroupRef", "UserGroupRef", "GroupID", "GroupID", true, false);
            _UserGroupRef.Parent_ = this;
            opt = new PredicateMap("dbo", "EventCalendar", "UserGroupRef", "UserGroupRef", _UserGroupRef);
            _options.Add(opt);
            
            
            // User_UserID and User_CreatedUserID both target User and differ only in key column.
            // GetFilter keeps a separate UserFilter for each, so conditions on one never apply to
            // the other.
            opt = new PredicateMap("dbo", "EventCalendar", "User_UserIDDot", "User_UserID.", null);
            _options.Add(opt);

            ObjectPredicate _User_UserID =  new ObjectPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(User), "User_UserID", "User_UserID", "UserID", "UserID", true, false);
            _User_UserID.Parent_ = this;
            opt = new PredicateMap("dbo", "EventCalendar", "User_UserID", "User_UserID", _User_UserID);
            _options.Add(opt);
            
            
            opt = new PredicateMap("dbo", "EventCalendar", "User_CreatedUserIDDot", "User_CreatedUserID.", null);
            _options.Add(opt);

            // Keyed by CreatedUserID, so this reference resolves to the creating user rather than
            // the UserID user.
            ObjectPredicate _User_CreatedUserID =  new ObjectPredicate("dbo", "EventCalendar", typeof(EventCalendar), typeof(User), "User_CreatedUserID", "User_CreatedUserID", "CreatedUserID", "CreatedUserID", true, false);
            _User_CreatedUserID.Parent_ = this;
            opt = new PredicateMap("dbo", "EventCalendar", "User_CreatedUserID", "User_CreatedUserID", _User_CreatedUserID);
            _options.Add(opt);
            
            
            // The two collection navigations get only a "…Dot" entry, with no ObjectPredicate.
            // ChainTrans translates them with Any, and SqlChainTrans joins them on their EventID
            // column.
            opt = new PredicateMap("dbo", "EventCalendar", "EventCalendarShareCircleDot", "EventCalendarShareCircle.", null );
            _options.Add(opt);
            
            opt = new PredicateMap("dbo", "EventCalendar", "NotificationTaskScheduleDot", "NotificationTaskSchedule.", null );
            _options.Add(opt);
            
            // The "(" entry has an empty key name and is added only to top-level filters.
            if (!MemberOpts)
            {
                opt = new PredicateMap("dbo", "EventCalendar", "", "(", null);
                opt.Description = "Sub-expression";
                _options.Add(opt);
            }

            // Negation is likewise offered only at top level; member-access filters cannot start a
            // term with "!".
            if (!MemberOpts)
            {
                opt = new PredicateMap("dbo", "EventCalendar", "", "!", null );
                opt.Description = "Not";
                _options.Add(opt);
            }

            // The alternate list is returned by Options while a unary operator is pending. A
            // top-level filter then offers only "(", and a member-access filter's list stays
            // empty.
            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                opt = new PredicateMap("dbo", "EventCalendar", "", "(", null);
                opt.Description = "Sub-expression";
                _alterOptions.Add(opt);
            }

            // Stores the constructor flag so the variant can be told apart after construction.
            MemberAccess = MemberOpts;
        }
        
	/// <summary>
	/// Child filter for Application_Ref. It stays null until GetFilter("Application_Ref.") creates
	/// it, and once non-null it routes both ChainTrans and SqlChainTrans through Application_Ref.
	/// </summary>
	private Application_Filter __Application_Ref = null;
        protected Application_Filter _Application_Ref 
        { 
            get { return __Application_Ref; }
            set { __Application_Ref = value; }
        }

        
	/// <summary>
	/// The next four backing fields follow the same pattern: null until their lead is used, then
	/// kept for the life of this filter.
	/// </summary>
	private EventTypeFilter __EventTypeRef = null;
        protected EventTypeFilter _EventTypeRef 
        { 
            get { return __EventTypeRef; }
            set { __EventTypeRef = value; }
        }

        
	private UserGroupFilter __UserGroupRef = null;
        protected UserGroupFilter _UserGroupRef 
        { 
            get { return __UserGroupRef; }
            set { __UserGroupRef = value; }
        }

        
	/// <summary>
	/// Holds the UserFilter for the UserID navigation; the CreatedUserID navigation below has its
	/// own UserFilter instance.
	/// </summary>
	private UserFilter __User_UserID = null;
        protected UserFilter _User_UserID 
        { 
            get { return __User_UserID; }
            set { __User_UserID = value; }
        }

        
	private UserFilter __User_CreatedUserID = null;
        protected UserFilter _User_CreatedUserID 
        { 
            get { return __User_CreatedUserID; }
            set { __User_CreatedUserID = value; }
        }

        
	/// <summary>
	/// Child filter over the share-circle collection. When set, ChainTrans emits an Any call and
	/// SqlChainTrans a join on EventID.
	/// </summary>
	private EventCalendarShareCircleFilter __EventCalendarShareCircle = null;
        protected EventCalendarShareCircleFilter _EventCalendarShareCircle 
        { 
            get { return __EventCalendarShareCircle; }
            set { __EventCalendarShareCircle = value; }
        }

        
	/// <summary>
	/// Same collection pattern for NotificationTaskSchedule.
	/// </summary>
	private NotificationTaskScheduleFilter __NotificationTaskSchedule = null;
        protected NotificationTaskScheduleFilter _NotificationTaskSchedule 
        { 
            get { return __NotificationTaskSchedule; }
            set { __NotificationTaskSchedule = value; }
        }


        /// <summary>
        /// Only EOF is copied. The parameterless constructor rebuilds the option lists, so the copy
        /// is always the top-level variant with no child filters, even when this instance is a
        /// member-access filter.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new EventCalendarFilter { EOF = this.EOF };
        }

        /// <summary>
        /// Same as the overload above, with IsHost also set on the new filter.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new EventCalendarFilter { IsHost = host, EOF = this.EOF };
        }

        /// <summary>
        /// Assigned typeof(EventCalendar) in the constructor.
        /// </summary>
        protected Type EntityType = null;

        /// <summary>
        /// Options switches lists based on the unary-operator state. It returns _alterOptions when
        /// childUop is set, or when Uop is set on a node that is not a group; otherwise it returns
        /// the full _options list.
        /// </summary>
        public override List<PredicateMap> Options
        {
            get
            {
                if ( childUop != null || (Uop != null && !IsGroup) )
                    return _alterOptions;
                return _options;
            }
        }

        /// <summary>
        /// Returns true for exactly the seven lead tokens that GetFilter handles. For example,
        /// "User_UserID." gives true, while "User_UserID" (no dot) and "UserID" give false.
        /// </summary>
        public override bool IsParentAccess( string Lead )
        {
                    return Lead == "Application_Ref." || Lead == "EventTypeRef." || Lead == "UserGroupRef." || Lead == "User_UserID." || Lead == "User_CreatedUserID." || Lead == "EventCalendarShareCircle." || Lead == "NotificationTaskSchedule.";
        }

        /// <summary>
        /// Child filters are created lazily and cached per lead, so repeated calls with one lead
        /// return the same instance and their terms accumulate on it. Any lead not listed returns
        /// null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch( Lead )
            {
                case "Application_Ref.":
                        if (_Application_Ref == null)
                        {
                            // The child is built as the member-access variant (true). OutterExpr
                            // links it back to this filter, so the child can reach its parent.
                            _Application_Ref = new Application_Filter(true);
                            _Application_Ref.OutterExpr = this;
                        }

                    return _Application_Ref;
                case "EventTypeRef.":
                        if (_EventTypeRef == null)
                        {
                            _EventTypeRef = new EventTypeFilter(true);
                            _EventTypeRef.OutterExpr = this;
                        }

                    return _EventTypeRef;
                case "UserGroupRef.":
                        if (_UserGroupRef == null)
                        {
                            _UserGroupRef = new UserGroupFilter(true);
                            _UserGroupRef.OutterExpr = this;
                        }

                    return _UserGroupRef;
                case "User_UserID.":
                        if (_User_UserID == null)
                        {
                            _User_UserID = new UserFilter(true);
                            _User_UserID.OutterExpr = this;
                        }

                    return _User_UserID;
                case "User_CreatedUserID.":
                        if (_User_CreatedUserID == null)
                        {
                            _User_CreatedUserID = new UserFilter(true);
                            _User_CreatedUserID.OutterExpr = this;
                        }

                    return _User_CreatedUserID;
                case "EventCalendarShareCircle.":
                        if (_EventCalendarShareCircle == null)
                        {
                            _EventCalendarShareCircle = new EventCalendarShareCircleFilter(true);
                            _EventCalendarShareCircle.OutterExpr = this;
                        }

                    return _EventCalendarShareCircle;
                case "NotificationTaskSchedule.":
                        if (_NotificationTaskSchedule == null)
                        {
                            _NotificationTaskSchedule = new NotificationTaskScheduleFilter(true);
                            _NotificationTaskSchedule.OutterExpr = this;
                        }

                    return _NotificationTaskSchedule;

            }
            return null;
        }
        

        /// <summary>
        /// d is the expression for the current entity and p an optional alternate path. Only the
        /// first non-null child, in the order checked below, is translated, and any later ones are
        /// ignored in this call. A single reference yields d.X != null &amp;&amp; child(d.X).
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr )
        {
        
            if ( _Application_Ref != null )
            {
                // When an alternate path is given, it is rebased onto the navigation property, so
                // the child receives p.Application_Ref alongside d.Application_Ref.
                if ( p != null )
                    p = Expression.PropertyOrField( p, "Application_Ref");

                // AndAlso short-circuits, so the child condition is never evaluated on a null
                // reference. For an event whose Application_Ref is null, the term is false
                // whatever the child tests, and the event is excluded.
                var pnz = Expression.NotEqual(Expression.PropertyOrField(d, "Application_Ref"), Expression.Constant(null));
                var si = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out strexpr);
                var ret = Expression.AndAlso(pnz, si);
                // The child's text is wrapped in MemberAccessFmt with the translated member name,
                // replacing the value the child wrote to strexpr. When translatestr is false the
                // result is an empty string.
                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), strexpr ) : "";
                return ret;
             }
        
            // Same null-guarded pattern for EventTypeRef.
            if ( _EventTypeRef != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "EventTypeRef");

                var pnz = Expression.NotEqual(Expression.PropertyOrField(d, "EventTypeRef"), Expression.Constant(null));
                var si = _EventTypeRef.Output(Expression.PropertyOrField(d, "EventTypeRef"), p, translatestr, out strexpr);
                var ret = Expression.AndAlso(pnz, si);
                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventTypeRef", null), strexpr ) : "";
                return ret;
             }
        
            // Same pattern for UserGroupRef.
            if ( _UserGroupRef != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "UserGroupRef");

                var pnz = Expression.NotEqual(Expression.PropertyOrField(d, "UserGroupRef"), Expression.Constant(null));
                var si = _UserGroupRef.Output(Expression.PropertyOrField(d, "UserGroupRef"), p, translatestr, out strexpr);
                var ret = Expression.AndAlso(pnz, si);
                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef", null), strexpr ) : "";
                return ret;
             }
        
            // Same pattern for User_UserID, via the property of that name rather than the UserID
            // column.
            if ( _User_UserID != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "User_UserID");

                var pnz = Expression.NotEqual(Expression.PropertyOrField(d, "User_UserID"), Expression.Constant(null));
                var si = _User_UserID.Output(Expression.PropertyOrField(d, "User_UserID"), p, translatestr, out strexpr);
                var ret = Expression.AndAlso(pnz, si);
                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_UserID", null), strexpr ) : "";
                return ret;
             }
        
            // Same pattern for User_CreatedUserID.
            if ( _User_CreatedUserID != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "User_CreatedUserID");

                var pnz = Expression.NotEqual(Expression.PropertyOrField(d, "User_CreatedUserID"), Expression.Constant(null));
                var si = _User_CreatedUserID.Output(Expression.PropertyOrField(d, "User_CreatedUserID"), p, translatestr, out strexpr);
                var ret = Expression.AndAlso(pnz, si);
                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_CreatedUserID", null), strexpr ) : "";
                return ret;
             }
        
            // The collection is reached through the EventCalendarShareCircleEnum property. The
            // child condition becomes x => child(x) inside Any, so the term holds when at least
            // one share circle matches, and an empty collection gives false.
            if ( _EventCalendarShareCircle != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "EventCalendarShareCircleEnum");

                        var pd = Expression.PropertyOrField(d, "EventCalendarShareCircleEnum");
                        // The property's static type is checked for an interface whose simple name
                        // is "IQueryable". This choice decides whether Queryable.Any or
                        // Enumerable.Any is called below.
                        var isq = pd.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();

                                var a = Expression.Parameter(typeof(EventCalendarShareCircle),  "x");
                                // The child is given the lambda parameter and a null path, so its
                                // conditions are written against each element x rather than
                                // against d.
                                var s = _EventCalendarShareCircle.Output( a, null, translatestr, out strexpr);
                                var lp = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(s, new ParameterExpression[]{a});
                                // The rebased alternate path is used when one was given; otherwise
                                // the collection property read from d is used.
                                var pp = p == null ? pd : p;
                                MethodInfo mi;

                                if (!isq)
                                {
                                    var methods = typeof(Enumerable).GetMethods();
                                    // Reflection picks the Any overload that takes an
                                    // IEnumerable<> and a Func<,>; the one-argument Any is
                                    // excluded by the parameter count. Single throws if zero or
                                    // several overloads pass the filter, and the chosen method is
                                    // closed over EventCalendarShareCircle.
                                    mi = methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof (IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof (Func<,>)).Single().MakeGenericMethod(typeof(EventCalendarShareCircle));
                                }
                                else
                                {
                                    var methods = typeof(Queryable).GetMethods();
                                    // The Queryable overload takes Expression<Func<T,bool>>, so
                                    // its only generic argument here is the element type; the
                                    // lambda lp is passed as a quoted
                                    // expression tree, which lets a query provider translate the
                                    // Any call instead of running it in memory.
                                    mi = methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof (IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof (Expression<>)).Single().MakeGenericMethod(typeof(EventCalendarShareCircle));
                                }
                                // A static call, hence the null instance. For Enumerable.Any, lp
                                // fits the Func parameter directly because a lambda expression's
                                // Type is its delegate type.
                                var ret = Expression.Call(null, mi, pp, lp);

                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarShareCircle", null), strexpr ) : "";
                return ret;
             }
        
            // Same Any-based pattern over NotificationTaskScheduleEnum.
            if ( _NotificationTaskSchedule != null )
            {
                if ( p != null )
                    p = Expression.PropertyOrField( p, "NotificationTaskScheduleEnum");

                        var pd = Expression.PropertyOrField(d, "NotificationTaskScheduleEnum");
                        // The same name-based IQueryable test picks the Queryable or Enumerable
                        // overload for this collection.
                        var isq = pd.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();

                                var a = Expression.Parameter(typeof(NotificationTaskSchedule),  "x");
                                // Conditions are again bound to the element parameter, not to d.
                                var s = _NotificationTaskSchedule.Output( a, null, translatestr, out strexpr);
                                var lp = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(s, new ParameterExpression[]{a});
                                var pp = p == null ? pd : p;
                                MethodInfo mi;

                                if (!isq)
                                {
                                    var methods = typeof(Enumerable).GetMethods();
                                    mi = methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof (IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof (Func<,>)).Single().MakeGenericMethod(typeof(NotificationTaskSchedule));
                                }
                                else
                                {
                                    var methods = typeof(Queryable).GetMethods();
                                    mi = methods.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof (IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof (Expression<>)).Single().MakeGenericMethod(typeof(NotificationTaskSchedule));
                                }
                                var ret = Expression.Call(null, mi, pp, lp);

                strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule", null), strexpr ) : "";
                return ret;
             }
             
             // Reached only when every child field is null, so the base class translates this
             // node's own terms.
             return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// This translator records joins in the SetRefTree, sets the SQL path and lets the child
        /// write its SQL, instead of building an expression tree. entity is an optional
        /// EventCalendar whose related objects are loaded or cleared first. The precedence among
        /// children is the same as in ChainTrans.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr )
        {
            if ( _Application_Ref != null )
            {
                // The four single-reference branches set UniqueRequired to false, and the two
                // collection branches set it to true. The flag is left on joins for code that
                // reads it later.
                joins.UniqueRequired = false;

                // Every branch asks for the EventCalendar repository. If CurrentDBContext is not a
                // MembershipPlusRepoBase, the as-cast yields null and the call throws a
                // NullReferenceException.
                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    // The parent is loaded only when its key is set and the reference is not yet
                    // loaded. For example, ApplicationID set with Application_Ref null triggers a
                    // load, while a null ApplicationID leaves the reference null and the child
                    // receives null.
                    if (thisobj.ApplicationID != null && thisobj.Application_Ref == null)
                        thisobj.Application_Ref = repobj.LoadUpperApplication_Ref(cntx, thisobj);
                }
                SetRefInfo setRef;

                // Join nodes are looked up by MemberRef, among the roots when no node is current
                // and among the current node's children otherwise. This reuses a node when the
                // same navigation is filtered twice at one level, and SingleOrDefault throws if
                // two nodes share the name.
                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // The new node describes Applications.ID joined to
                        // EventCalendar.ApplicationID, with both schemas mapped from "dbo" through
                        // rspecs.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Applications", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ApplicationID" }, MemberRef = "_Application_Ref_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Applications", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ApplicationID" }, MemberRef = "_Application_Ref_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        // Only nested nodes get a ParentRef; root nodes are kept in RefRoots
                        // without one.
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                // Saves the current node and makes setRef current, so navigations nested inside
                // the child attach beneath it. It is restored after ToSql; if ToSql throws, that
                // restore step does not run.
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                // The child's column references use this path, built from GetRefPath("_") plus a
                // trailing dot, and PathAppended records that the path is in place.
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                // The child receives the related object loaded above, or null when there is no
                // entity or no key.
                _Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, thisobj != null ? thisobj.Application_Ref : null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Same join pattern for EventTypeRef.
            if ( _EventTypeRef != null )
            {
                joins.UniqueRequired = false;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    if (thisobj.EventTypeID != null && thisobj.EventTypeRef == null)
                        thisobj.EventTypeRef = repobj.LoadUpperEventTypeRef(cntx, thisobj);
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_EventTypeRef_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // The join is EventTypes.ID to EventCalendar.EventTypeID.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventTypes", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "EventTypeID" }, MemberRef = "_EventTypeRef_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventTypeRef_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventTypes", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "EventTypeID" }, MemberRef = "_EventTypeRef_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                _EventTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, thisobj != null ? thisobj.EventTypeRef : null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventTypeRef", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Same join pattern for UserGroupRef.
            if ( _UserGroupRef != null )
            {
                joins.UniqueRequired = false;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    if (thisobj.GroupID != null && thisobj.UserGroupRef == null)
                        thisobj.UserGroupRef = repobj.LoadUpperUserGroupRef(cntx, thisobj);
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // The join is UserGroups.ID to EventCalendar.GroupID.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "GroupID" }, MemberRef = "_UserGroupRef_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "GroupID" }, MemberRef = "_UserGroupRef_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                _UserGroupRef.ToSql(cntx, rspecs, sqlexpr, joins, thisobj != null ? thisobj.UserGroupRef : null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Same join pattern for User_UserID.
            if ( _User_UserID != null )
            {
                joins.UniqueRequired = false;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    if (thisobj.UserID != null && thisobj.User_UserID == null)
                        thisobj.User_UserID = repobj.LoadUpperUser_UserID(cntx, thisobj);
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_User_UserID_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // This and the CreatedUserID branch both join Users.ID, but with distinct
                        // MemberRef names, so filtering on both users produces two separate join
                        // nodes.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "UserID" }, MemberRef = "_User_UserID_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_UserID_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "UserID" }, MemberRef = "_User_UserID_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                _User_UserID.ToSql(cntx, rspecs, sqlexpr, joins, thisobj != null ? thisobj.User_UserID : null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_UserID", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Same join pattern for User_CreatedUserID, on the CreatedUserID column.
            if ( _User_CreatedUserID != null )
            {
                joins.UniqueRequired = false;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    if (thisobj.CreatedUserID != null && thisobj.User_CreatedUserID == null)
                        thisobj.User_CreatedUserID = repobj.LoadUpperUser_CreatedUserID(cntx, thisobj);
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_User_CreatedUserID_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "CreatedUserID" }, MemberRef = "_User_CreatedUserID_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_CreatedUserID_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "CreatedUserID" }, MemberRef = "_User_CreatedUserID_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                _User_CreatedUserID.ToSql(cntx, rspecs, sqlexpr, joins, thisobj != null ? thisobj.User_CreatedUserID : null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_CreatedUserID", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Collection branch: the join direction is reversed relative to the single references.
            if ( _EventCalendarShareCircle != null )
            {
                joins.UniqueRequired = true;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    // Any loaded share circles on the entity are cleared, and the child's ToSql
                    // further down receives null in place of an entity.
                    thisobj.EventCalendarShareCircles = null;
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendarShareCircle_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // The join is EventCalendarShareCircles.EventID to EventCalendar.ID.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventCalendarShareCircles", JointKeys_ = new string[]{ "EventID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ID" }, MemberRef = "_EventCalendarShareCircle_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendarShareCircle_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventCalendarShareCircles", JointKeys_ = new string[]{ "EventID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ID" }, MemberRef = "_EventCalendarShareCircle_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                // Null is passed as the entity, so the child builds its SQL without a specific
                // related object.
                _EventCalendarShareCircle.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendarShareCircle", null), ex ) : "";

                joins.CurrentRef = lastRef;
                return;
            }

            // Same collection pattern for NotificationTaskSchedule.
            if ( _NotificationTaskSchedule != null )
            {
                joins.UniqueRequired = true;

                var repobj = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                var thisobj = entity as EventCalendar;
                if (thisobj != null)
                {
                    // Clears any loaded schedules before translation, as the share-circle branch
                    // does.
                    thisobj.NotificationTaskSchedules = null;
                }
                SetRefInfo setRef;

                if (joins.CurrentRef == null)
                {
                    setRef = joins.RefRoots.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                    if (setRef == null)
                    {
                        // The join is NotificationTaskSchedules.EventID to EventCalendar.ID.
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "NotificationTaskSchedules", JointKeys_ = new string[]{ "EventID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ID" }, MemberRef = "_NotificationTaskSchedule_"};
                        joins.RefRoots.Add(setRef);
                    }
                }
                else
                {
                    setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                    if (setRef == null)
                    {
                        setRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "NotificationTaskSchedules", JointKeys_ = new string[]{ "EventID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[]{ "ID" }, MemberRef = "_NotificationTaskSchedule_"};
                        joins.CurrentRef.ChildRefs.Add(setRef);
                        setRef.ParentRef = joins.CurrentRef;
                    }
                }
                var lastRef = joins.CurrentRef;
                joins.CurrentRef = setRef;

                setRef.SetRef = repobj;
                sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                string ex;
                _NotificationTaskSchedule.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out ex );
                expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule", null), ex ) : "";

                // Restores the saved node so sibling terms attach at the original level.
                joins.CurrentRef = lastRef;
                return;
            }
            // With no child set, the base class writes this node's own SQL.
            base.SqlChainTrans( cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr );
        }

    }

}
