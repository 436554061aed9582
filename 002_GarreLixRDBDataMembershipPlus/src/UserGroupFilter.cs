/*
 * Builds one UserGroup level of a filter-expression tree and turns it either into a LINQ
 * expression or into SQL with joins. The constructor fills a list of selectable options: six
 * column predicates, an object predicate on UpperRef, nine dotted navigation leads, plus
 * sub-expression and negation entries for a top-level filter. GetFilter creates at most one child
 * filter per lead on first request and links it back through OutterExpr. ChainTrans and
 * SqlChainTrans then test those child fields in a fixed order and translate only the first
 * non-null one, falling back to the base class when none exists. SqlChainTrans also finds or adds
 * a node in the shared SetRefTree, makes it current while the child emits SQL, and restores the
 * previous node afterwards.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus.Resources;


namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Each navigation child is itself a FilterExpr, so chains such as a group, its parent, and
    /// that parent's members become a tree of these objects. Each level follows at most one child
    /// during translation.
    /// </summary>
    public class UserGroupFilter : FilterExpr
    {
        /// <summary>
        /// Child filters for each navigation lead. They stay null until GetFilter is called with
        /// the matching lead. Being non-null is the only signal ChainTrans and SqlChainTrans use to
        /// pick a branch.
        /// </summary>
        private Application_Filter __Application_Ref = null;
        private UserGroupFilter __UpperRef = null;
        private UserGroupTypeFilter __UserGroupTypeRef = null;
        private AnnouncementFilter __Announcement = null;
        private EventCalendarFilter __EventCalendar = null;
        private ShortMessageFilter __ShortMessage = null;
        private UserGroupAdminRoleFilter __UserGroupAdminRole = null;
        /// <summary>
        /// Filters over the member rows whose UserGroupID joins to this group's ID. In
        /// SqlChainTrans this is a one-to-many join, not a single reference.
        /// </summary>
        private UserGroupMemberFilter __UserGroupMember = null;
        /// <summary>
        /// Filters over child groups, the rows whose ParentID equals this group's ID. This is the
        /// opposite direction from __UpperRef, which follows this group's own ParentID up to its
        /// parent.
        /// </summary>
        private UserGroupFilter __UserGroup = null;
        /// <summary>
        /// Primary option list built by the constructor and returned by Options while no operator
        /// state redirects to _alterOptions.
        /// </summary>
        private List<PredicateMap> _options = null;
        /// <summary>
        /// Records the entity this filter describes. It is set once in the constructor and not
        /// changed again in this class.
        /// </summary>
        protected Type EntityType = null;
        /// <summary>
        /// Shared by every instance for the integer GroupTypeID column. int.Parse throws
        /// FormatException on text such as "abc" and OverflowException past the Int32 range, for
        /// example on "2147483648".
        /// </summary>
        private static ValueParser intParser = (v) => int.Parse(v);

        /// <summary>
        /// Passes false, so the instance is a top-level filter: it gets the "(" and "!" entries and
        /// MemberAccess stays false.
        /// </summary>
        public UserGroupFilter():this(false)
        {
            
        }

        /// <summary>
        /// MemberOpts is true when GetFilter creates this object as a navigation child. In that
        /// case the sub-expression and Not entries are left out of both option lists and
        /// MemberAccess is set true.
        /// </summary>
        public UserGroupFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(UserGroup);
            PredicateMap p;
            UnitPredicateBase u;

            // Each column entry repeats the same steps. It builds a predicate for the UserGroups
            // table, sets its type tags, points Parent_ at this filter, and wraps it in a
            // PredicateMap keyed by the column name. The first boolean argument is false for ID,
            // ApplicationID and GroupTypeID and true for GroupName, GroupPassphrase and ParentID;
            // keep that pattern when adding a column.
            u = new StringPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(string), "ID", "ID", false, false);
            ((StringPredicate)u).xType_ = "GUID";
            ((StringPredicate)u).dbType_ = "UniqueIdentifier NOT NULL";
            // The predicate gets its owner before it is wrapped, so every option in the list
            // refers back to this same filter instance.
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "ID", "ID", ((UnitPredicateBase)u));
            _options.Add(p);

            // GroupName and GroupPassphrase are plain text columns. Their dbType_ is NVarChar with
            // no length or NOT NULL suffix, unlike the GUID columns.
            u = new StringPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(string), "GroupName", "GroupName", true, false);
            ((StringPredicate)u).xType_ = "String";
            ((StringPredicate)u).dbType_ = "NVarChar";
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "GroupName", "GroupName", ((UnitPredicateBase)u));
            _options.Add(p);

            u = new StringPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(string), "GroupPassphrase", "GroupPassphrase", true, false);
            ((StringPredicate)u).xType_ = "String";
            ((StringPredicate)u).dbType_ = "NVarChar";
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "GroupPassphrase", "GroupPassphrase", ((UnitPredicateBase)u));
            _options.Add(p);

            // ApplicationID is the key on the UserGroups side of the Application_Ref join that
            // SqlChainTrans builds against Applications.ID.
            u = new StringPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(string), "ApplicationID", "ApplicationID", false, false);
            ((StringPredicate)u).xType_ = "GUID";
            ((StringPredicate)u).dbType_ = "UniqueIdentifier NOT NULL";
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "ApplicationID", "ApplicationID", ((UnitPredicateBase)u));
            _options.Add(p);

            // GroupTypeID is the only numeric column. It is parsed through intParser and is the
            // UserGroups-side key of the join to UserGroupTypes.ID.
            u = new NumericPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(int), "GroupTypeID", "GroupTypeID", false, false, intParser);
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "GroupTypeID", "GroupTypeID", ((UnitPredicateBase)u));
            _options.Add(p);

            // ParentID is declared "UniqueIdentifier NULL", so a group may have no parent. That is
            // why UpperRef is null-guarded in ChainTrans and only loaded in SqlChainTrans when
            // ParentID has a value.
            u = new StringPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(string), "ParentID", "ParentID", true, false);
            ((StringPredicate)u).xType_ = "GUID";
            ((StringPredicate)u).dbType_ = "UniqueIdentifier NULL";
            u.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "ParentID", "ParentID", ((UnitPredicateBase)u));
            _options.Add(p);

        	// Entries with a null predicate and a lead ending in "." are navigation options. The
        	// lead text must match the strings in IsParentAccess and GetFilter character for
        	// character, or the option leads nowhere.
        	p = new PredicateMap("dbo", "UserGroups", "Application_RefDot", "Application_Ref.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "UpperRefDot", "UpperRef.", null);
            _options.Add(p);

            // This ObjectPredicate, keyed "UpperRef" without a dot, lets the parent reference be
            // tested as a value through the ParentID column. It is separate from the "UpperRef."
            // lead, which opens a nested filter over the parent's own fields.
            UnitPredicateBase ou = new ObjectPredicate("dbo", "UserGroups", typeof(UserGroup), typeof(UserGroup), "UpperRef", "UpperRef", "ParentID", "ParentID", true, false);
            ou.Parent_ = this;
        	p = new PredicateMap("dbo", "UserGroups", "UpperRef", "UpperRef", ((UnitPredicateBase)ou));
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "UserGroupTypeRefDot", "UserGroupTypeRef.", null);
            _options.Add(p);

        	// The leads from "Announcement." onward point to collections. ChainTrans turns them
        	// into Any calls and SqlChainTrans gives them unique-required joins.
        	p = new PredicateMap("dbo", "UserGroups", "AnnouncementDot", "Announcement.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "EventCalendarDot", "EventCalendar.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "ShortMessageDot", "ShortMessage.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "UserGroupAdminRoleDot", "UserGroupAdminRole.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "UserGroupMemberDot", "UserGroupMember.", null);
            _options.Add(p);

        	p = new PredicateMap("dbo", "UserGroups", "UserGroupDot", "UserGroup.", null);
            _options.Add(p);
            // The sub-expression entry uses an empty key and "(" as its lead. Only top-level
            // filters get it, so a member-access child cannot open its own group.
            if(!MemberOpts)
            {
	        	p = new PredicateMap("dbo", "UserGroups", "", "(", null);
	        	p.Description = "Sub-expression";
				_options.Add(p);
            }

            // The Not entry has the same guard as the sub-expression entry. It is never added to
            // _alterOptions.
            if(!MemberOpts)
            {
	            p = new PredicateMap("dbo", "UserGroups", "", "!", null);
	            p.Description = "Not";
	            _options.Add(p);
            }
            // _alterOptions is reset for every instance. It holds one entry for a top-level filter
            // and stays empty for a member-access child.
            _alterOptions = new List<PredicateMap>();
            if (!MemberOpts)
            {
	        	p = new PredicateMap("dbo", "UserGroups", "", "(", null);
	        	p.Description = "Sub-expression";
				_alterOptions.Add(p);
            }
            // Set last, after both option lists are complete.
            MemberAccess = MemberOpts;
        }

        /// <summary>
        /// Returns a fresh top-level filter that carries over only EOF. Columns, options and child
        /// filters are rebuilt by the default constructor, not copied.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new UserGroupFilter() { EOF = EOF };
        }

        /// <summary>
        /// Same as the other CreateNew, but also carries the host flag into the new top-level
        /// instance.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new UserGroupFilter() { IsHost = host, EOF = EOF };
        }

        /// <summary>
        /// These protected properties only wrap the child fields, so subclasses can read or replace
        /// a child. Setting one to null makes the translators skip that branch.
        /// </summary>
        protected Application_Filter _Application_Ref
        {
            get
            {
                return __Application_Ref;
            }
            set
            {
                __Application_Ref = value;
            }
        }

        protected UserGroupFilter _UpperRef
        {
            get
            {
                return __UpperRef;
            }
            set
            {
                __UpperRef = value;
            }
        }

        protected UserGroupTypeFilter _UserGroupTypeRef
        {
            get
            {
                return __UserGroupTypeRef;
            }
            set
            {
                __UserGroupTypeRef = value;
            }
        }

        protected AnnouncementFilter _Announcement
        {
            get
            {
                return __Announcement;
            }
            set
            {
                __Announcement = value;
            }
        }

        protected EventCalendarFilter _EventCalendar
        {
            get
            {
                return __EventCalendar;
            }
            set
            {
                __EventCalendar = value;
            }
        }

        protected ShortMessageFilter _ShortMessage
        {
            get
            {
                return __ShortMessage;
            }
            set
            {
                __ShortMessage = value;
            }
        }

        protected UserGroupAdminRoleFilter _UserGroupAdminRole
        {
            get
            {
                return __UserGroupAdminRole;
            }
            set
            {
                __UserGroupAdminRole = value;
            }
        }

        protected UserGroupMemberFilter _UserGroupMember
        {
            get
            {
                return __UserGroupMember;
            }
            set
            {
                __UserGroupMember = value;
            }
        }

        protected UserGroupFilter _UserGroup
        {
            get
            {
                return __UserGroup;
            }
            set
            {
                __UserGroup = value;
            }
        }

        /// <summary>
        /// Chooses which options are offered next. Take a new top-level filter with no Uop and no
        /// childUop: it gets _options with 18 entries (six columns, nine leads, the UpperRef object
        /// predicate, "(" and "!"). Once childUop is set, or Uop is set outside a group, it gets
        /// _alterOptions, which holds only "(". A member-access child has 16 primary entries and an
        /// empty alternative list.
        /// </summary>
        public override List<PredicateMap> Options
        {
            get
            {
                if (childUop != null || (Uop != null && !IsGroup))
                    return _alterOptions;
                else
                    return _options;
            }
        }

        /// <summary>
        /// Recognizes exactly the nine dotted leads the constructor registers, using ordinal,
        /// case-sensitive string equality. For example, "UpperRef." returns true but "UpperRef"
        /// returns false, because that key belongs to the ObjectPredicate instead.
        /// </summary>
        public override bool IsParentAccess(string Lead)
        {
            if (Lead == "Application_Ref." 
            	|| Lead == "UpperRef." 
            	|| Lead == "UserGroupTypeRef." 
            	|| Lead == "Announcement." 
            	|| Lead == "EventCalendar." 
            	|| Lead == "ShortMessage." 
            	|| Lead == "UserGroupAdminRole." 
            	|| Lead == "UserGroupMember." 
            	|| Lead == "UserGroup.")
                return true;
            else
                return false;        
        }   
		

        /// <summary>
        /// Returns the child filter for a lead, creating it on the first call and returning the
        /// same instance on later calls. Unknown leads, including the column keys, return null.
        /// Each child is built with MemberOpts true and gets this object as its OutterExpr.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead) 
        {
            if (Lead == "Application_Ref.")
            {
                if (_Application_Ref == null)
                {
                    _Application_Ref = new Application_Filter(true);
                    _Application_Ref.OutterExpr = this;
                }
                return _Application_Ref;
            }
            if (Lead == "UpperRef.")
            {
                if (_UpperRef == null)
                {
                    // "UpperRef." and "UserGroup." both create another UserGroupFilter. The tree
                    // can therefore nest to any depth, but each level is only allocated when its
                    // lead is actually requested.
                    _UpperRef = new UserGroupFilter(true);
                    _UpperRef.OutterExpr = this;
                }
                return _UpperRef;
            }
            if (Lead == "UserGroupTypeRef.")
            {
                if (_UserGroupTypeRef == null)
                {
                    _UserGroupTypeRef = new UserGroupTypeFilter(true);
                    _UserGroupTypeRef.OutterExpr = this;
                }
                return _UserGroupTypeRef;
            }
            if (Lead == "Announcement.")
            {
                if (_Announcement == null)
                {
                    _Announcement = new AnnouncementFilter(true);
                    _Announcement.OutterExpr = this;
                }
                return _Announcement;
            }
            if (Lead == "EventCalendar.")
            {
                if (_EventCalendar == null)
                {
                    _EventCalendar = new EventCalendarFilter(true);
                    _EventCalendar.OutterExpr = this;
                }
                return _EventCalendar;
            }
            if (Lead == "ShortMessage.")
            {
                if (_ShortMessage == null)
                {
                    _ShortMessage = new ShortMessageFilter(true);
                    _ShortMessage.OutterExpr = this;
                }
                return _ShortMessage;
            }
            if (Lead == "UserGroupAdminRole.")
            {
                if (_UserGroupAdminRole == null)
                {
                    _UserGroupAdminRole = new UserGroupAdminRoleFilter(true);
                    _UserGroupAdminRole.OutterExpr = this;
                }
                return _UserGroupAdminRole;
            }
            if (Lead == "UserGroupMember.")
            {
                if (_UserGroupMember == null)
                {
                    _UserGroupMember = new UserGroupMemberFilter(true);
                    _UserGroupMember.OutterExpr = this;
                }
                return _UserGroupMember;
            }
            if (Lead == "UserGroup.")
            {
                if (_UserGroup == null)
                {
                    _UserGroup = new UserGroupFilter(true);
                    _UserGroup.OutterExpr = this;
                }
                return _UserGroup;
            }

            return null;
        }

        /// <summary>
        /// Translates the chain into a LINQ expression over d, the current UserGroup expression. p
        /// is an optional parallel expression that is advanced along the same member path. The
        /// branches are checked in field order and the first non-null child wins, so a filter with
        /// both _UpperRef and _Announcement set translates only UpperRef. strexpr carries the
        /// child's readable text wrapped in MemberAccessFmt, or "" when translatestr is false.
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) 
        {
            if (_Application_Ref != null)
            {
                // p is moved to the same member as d so both stay aligned before the child builds
                // on them.
                if (p != null)
                	p = Expression.PropertyOrField(p, "Application_Ref"); 
                // The child writes its own strexpr through the out parameter first. The next line
                // then wraps it with the localized member name.
                Expression e = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out strexpr);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), strexpr) : "";
                return e;
            }

            // UpperRef is the only reference branch guarded against null, because ParentID can be
            // empty.
            if (_UpperRef != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "UpperRef"); 
                
                // AndAlso short-circuits, so for a group whose UpperRef is null the child
                // predicate is never evaluated. Without the guard, accessing members of the
                // missing parent would throw during in-memory evaluation. The result reads as
                // d.UpperRef != null && child(d.UpperRef).
                BinaryExpression ne = Expression.NotEqual(Expression.PropertyOrField(d, "UpperRef"), Expression.Constant(null));
                Expression ie = _UpperRef.Output(Expression.PropertyOrField(d, "UpperRef"), p, translatestr, out strexpr);
                
                BinaryExpression ae = Expression.AndAlso(ne, ie);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef"), strexpr) : "";
                return ae;
            }

            // UserGroupTypeRef follows the same unguarded single-reference pattern as
            // Application_Ref, with GroupTypeID as its key.
            if (_UserGroupTypeRef != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "UserGroupTypeRef"); 
                Expression e = _UserGroupTypeRef.Output(Expression.PropertyOrField(d, "UserGroupTypeRef"), p, translatestr, out strexpr);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupTypeRef"), strexpr) : "";
                return e;
            }

            // Collection branches read the property with an "Enum" suffix and produce
            // d.AnnouncementEnum.Any(x => child(x)). The result is true when at least one related
            // row matches, and false for an empty collection.
            if (_Announcement != null)
            {
                // For collections, p is still advanced, and it replaces me as the Any source when
                // present.
                if (p != null)
                	p = Expression.PropertyOrField(p, "AnnouncementEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "AnnouncementEnum");
                // Checks for the non-generic IQueryable interface by name. Every IQueryable<T>
                // also implements it, so a queryable property takes the Queryable path and keeps
                // the lambda as an expression tree, while a plain enumerable gets Enumerable.Any
                // with a compiled-delegate signature.
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                // The child is translated against this lambda parameter rather than d. Each
                // collection element is tested independently of the outer group.
                ParameterExpression xAnnouncement = Expression.Parameter(typeof(Announcement), "x");

                
                // p is passed as null here because inside the lambda there is no parallel path to
                // follow. Only the element parameter exists.
                Expression e = _Announcement.Output(xAnnouncement, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<Announcement, bool>>(e, new ParameterExpression[] { xAnnouncement });
                // The Any source is p when a parallel path was supplied, otherwise the member read
                // from d.
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	// Enumerable defines two Any overloads. Requiring two parameters, an
                	// IEnumerable<> source and a Func<,> predicate leaves exactly one, and Single
                	// throws if that ever stops being true. It is then closed over the element
                	// type, for example Any<Announcement>.
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(Announcement));
                }
                else
                {
                	// The Queryable search mirrors the Enumerable one, with IQueryable<> and
                	// Expression<> as the required parameter shapes.
                	minfs = typeof(Queryable).GetMethods();
                	// The Queryable overload takes Expression<Func<T,bool>>; its only generic
                	// argument is the element type.
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(Announcement));
                }
 
                // The instance is null because Any is a static extension method; the source and
                // the lambda are its two arguments.
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), strexpr) : "";
                return mce;
            }

            // The same collection pattern applied to EventCalendarEnum with EventCalendar
            // elements.
            if (_EventCalendar != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "EventCalendarEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "EventCalendarEnum");
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                ParameterExpression xEventCalendar = Expression.Parameter(typeof(EventCalendar), "x");

                
                Expression e = _EventCalendar.Output(xEventCalendar, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<EventCalendar, bool>>(e, new ParameterExpression[] { xEventCalendar });
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(EventCalendar));
                }
                else
                {
                	minfs = typeof(Queryable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(EventCalendar));
                }
 
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), strexpr) : "";
                return mce;
            }

            // The same collection pattern applied to ShortMessageEnum with ShortMessage elements.
            if (_ShortMessage != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "ShortMessageEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "ShortMessageEnum");
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                ParameterExpression xShortMessage = Expression.Parameter(typeof(ShortMessage), "x");

                
                Expression e = _ShortMessage.Output(xShortMessage, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<ShortMessage, bool>>(e, new ParameterExpression[] { xShortMessage });
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(ShortMessage));
                }
                else
                {
                	minfs = typeof(Queryable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(ShortMessage));
                }
 
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), strexpr) : "";
                return mce;
            }

            // The same collection pattern applied to UserGroupAdminRoleEnum with
            // UserGroupAdminRole elements.
            if (_UserGroupAdminRole != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "UserGroupAdminRoleEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "UserGroupAdminRoleEnum");
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                ParameterExpression xUserGroupAdminRole = Expression.Parameter(typeof(UserGroupAdminRole), "x");

                
                Expression e = _UserGroupAdminRole.Output(xUserGroupAdminRole, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<UserGroupAdminRole, bool>>(e, new ParameterExpression[] { xUserGroupAdminRole });
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(UserGroupAdminRole));
                }
                else
                {
                	minfs = typeof(Queryable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(UserGroupAdminRole));
                }
 
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupAdminRole"), strexpr) : "";
                return mce;
            }

            // The same collection pattern applied to UserGroupMemberEnum with UserGroupMember
            // elements.
            if (_UserGroupMember != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "UserGroupMemberEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "UserGroupMemberEnum");
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                ParameterExpression xUserGroupMember = Expression.Parameter(typeof(UserGroupMember), "x");

                
                Expression e = _UserGroupMember.Output(xUserGroupMember, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<UserGroupMember, bool>>(e, new ParameterExpression[] { xUserGroupMember });
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(UserGroupMember));
                }
                else
                {
                	minfs = typeof(Queryable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(UserGroupMember));
                }
 
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupMember"), strexpr) : "";
                return mce;
            }

            // Child groups use the same Any pattern over UserGroupEnum. The lambda element is
            // itself a UserGroup, so the nested filter may recurse through this class again.
            if (_UserGroup != null)
            {
                if (p != null)
                	p = Expression.PropertyOrField(p, "UserGroupEnum"); 

                MemberExpression me = Expression.PropertyOrField(d, "UserGroupEnum");
                bool IsLinqToSql = me.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                ParameterExpression xUserGroup = Expression.Parameter(typeof(UserGroup), "x");

                
                Expression e = _UserGroup.Output(xUserGroup, null, translatestr, out strexpr);
                LambdaExpression le = Expression.Lambda<Func<UserGroup, bool>>(e, new ParameterExpression[] { xUserGroup });
                Expression oe = p == null ? me : p;
                MethodInfo[] minfs;
                MethodInfo minfo;
                
                if (!IsLinqToSql)
                {
                	minfs = typeof(Enumerable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(UserGroup));
                }
                else
                {
                	minfs = typeof(Queryable).GetMethods();
                	minfo = minfs.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(UserGroup));
                }
 
                MethodCallExpression mce = Expression.Call(null, minfo, oe, le);
                
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroup"), strexpr) : "";
                return mce;
            }

            // Reached when no navigation child exists. The base class handles this level's own
            // column predicates.
            return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// Translates the chain into SQL by adding join nodes to joins and delegating to the first
        /// non-null child's ToSql. The else-if order matches ChainTrans. When entity is a
        /// UserGroup, references are loaded and collections are cleared before the child runs. With
        /// no child set, the base implementation handles the column predicates.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            if (_Application_Ref != null)
            {
            	// Reference branches set UniqueRequired to false and collection branches set it to
            	// true. It is set before the child's ToSql runs, so a deeper level can overwrite
            	// it.
            	joins.UniqueRequired = false;
                // The `as` cast yields null if the current DB context is not a
                // MembershipPlusRepoBase, and the CreateUserGroupRepo call then throws
                // NullReferenceException. The repository is used both to load the reference and as
                // the join node's SetRef.
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				// The entity is optional. When it is a UserGroup without a loaded Application_Ref,
				// the reference is loaded, so the child receives a real Application object instead
				// of null.
				if (item != null)
				{
		            if (item.Application_Ref == null)
						item.Application_Ref = Repo.LoadUpperApplication_Ref(cntx, item);
		        }

                // sr is the join node for this lead; br keeps the node that was current on entry
                // so it can be restored.
                SetRefInfo sr, br;
                // A null CurrentRef means this filter sits at the root of the join tree, so the
                // node is looked up among RefRoots rather than under a parent.
                if (joins.CurrentRef == null)
                {
                    // Find-or-add keeps one node per MemberRef at each level, so translating the
                    // same lead twice reuses the join instead of adding a duplicate.
                    // SingleOrDefault would throw if two nodes ever shared a MemberRef.
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        // Schema names go through mapSchema instead of a hard-coded "dbo", so the
                        // repository specs can remap them.
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "Applications";
                        // The keys pair up by position: Applications.ID on the joined side with
                        // UserGroups.ApplicationID on this side. Composite keys would need both
                        // arrays in the same order.
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ApplicationID" };
                        sr.MemberRef = "_Application_Ref_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    // Below the root the node lives among the current node's ChildRefs. The same
                    // MemberRef can therefore appear once at each depth.
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "Applications";
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ApplicationID" };
                        sr.MemberRef = "_Application_Ref_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        // The back link ties the new node to its parent in the tree. The
                        // root-level branch does not set one.
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                // CurrentRef is switched to this node before the child translates, so joins the
                // child adds nest under it. The saved br is restored at the end of the branch.
                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                // The child's column references are prefixed with this path. PathAppended marks
                // that the prefix has already been set at this level.
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                // The loaded reference, or null when no entity was given, is handed to the child
                // as its own entity. It can then load further references in turn.
                _Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, item != null ? item.Application_Ref : null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), strexpr) : "";
                // Restoring the saved node lets the caller keep adding joins at the level it
                // started from. Skipping this would attach later siblings under this join.
                joins.CurrentRef = br;
            }
            else if (_UpperRef != null)
            {
            	joins.UniqueRequired = false;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
		            // The parent is only loaded when ParentID has a value. A root group keeps
		            // UpperRef null, and null is passed to the child.
		            if (item.ParentID != null && item.UpperRef == null)
						item.UpperRef = Repo.LoadUpperUpperRef(cntx, item);
		        }

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        // UpperRef joins UserGroups to itself: the joined row's ID equals this
                        // row's ParentID.
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroups";
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ParentID" };
                        sr.MemberRef = "_UpperRef_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroups";
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ParentID" };
                        sr.MemberRef = "_UpperRef_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _UpperRef.ToSql(cntx, rspecs, sqlexpr, joins, item != null ? item.UpperRef : null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_UserGroupTypeRef != null)
            {
            	joins.UniqueRequired = false;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
		            // The group-type reference has no null-key check, unlike UpperRef. It is
		            // loaded whenever it is not yet set.
		            if (item.UserGroupTypeRef == null)
						item.UserGroupTypeRef = Repo.LoadUpperUserGroupTypeRef(cntx, item);
		        }

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupTypeRef_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins UserGroupTypes.ID to UserGroups.GroupTypeID.
                        sr.JointSetName_ = "UserGroupTypes";
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "GroupTypeID" };
                        sr.MemberRef = "_UserGroupTypeRef_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupTypeRef_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroupTypes";
                        sr.JointKeys_ = new String[] { "ID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "GroupTypeID" };
                        sr.MemberRef = "_UserGroupTypeRef_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _UserGroupTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, item != null ? item.UserGroupTypeRef : null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupTypeRef"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_Announcement != null)
            {
            	// From here on the branches handle collections. None of them loads related rows
            	// for the entity, and the child's ToSql receives null as its entity.
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    // The entity's Announcements collection is set to null before the join is
				    // recorded.
				    item.Announcements = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins Announcements.GroupID to UserGroups.ID; many announcement rows can
                        // match one group.
                        sr.JointSetName_ = "Announcements";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_Announcement_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "Announcements";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_Announcement_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _Announcement.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_EventCalendar != null)
            {
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    // The EventCalendars collection is cleared, following the same pattern as the
				    // other collection branches.
				    item.EventCalendars = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins EventCalendar.GroupID to UserGroups.ID. The joined set name here
                        // is the singular form, as written.
                        sr.JointSetName_ = "EventCalendar";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_EventCalendar_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "EventCalendar";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_EventCalendar_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _EventCalendar.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_ShortMessage != null)
            {
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    item.ShortMessages = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins ShortMessages.GroupID to UserGroups.ID.
                        sr.JointSetName_ = "ShortMessages";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_ShortMessage_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "ShortMessages";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_ShortMessage_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _ShortMessage.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_UserGroupAdminRole != null)
            {
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    item.UserGroupAdminRoles = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupAdminRole_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Joins UserGroupAdminRoles.GroupID to UserGroups.ID.
                        sr.JointSetName_ = "UserGroupAdminRoles";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroupAdminRole_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupAdminRole_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroupAdminRoles";
                        sr.JointKeys_ = new String[] { "GroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroupAdminRole_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _UserGroupAdminRole.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupAdminRole"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_UserGroupMember != null)
            {
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    item.UserGroupMembers = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupMember_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroupMembers";
                        // The member table's key is UserGroupID rather than GroupID. It is paired
                        // with UserGroups.ID.
                        sr.JointKeys_ = new String[] { "UserGroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroupMember_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupMember_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroupMembers";
                        sr.JointKeys_ = new String[] { "UserGroupID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroupMember_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                _UserGroupMember.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupMember"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else if (_UserGroup != null)
            {
            	joins.UniqueRequired = true;
                UserGroupRepoBase Repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupRepo();
                UserGroup item = entity as UserGroup;
				if (item != null)
				{
				    // Clears the entity's child-group collection, not its parent reference.
				    item.UserGroups = null;
				}

                SetRefInfo sr, br;
                if (joins.CurrentRef == null)
                {
                    sr = joins.RefRoots.Where(d => d.MemberRef == "_UserGroup_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroups";
                        // Child groups reverse the UpperRef join: the joined row's ParentID equals
                        // this row's ID. One group can match many child rows, hence UniqueRequired
                        // is true.
                        sr.JointKeys_ = new String[] { "ParentID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroup_";
                        joins.RefRoots.Add(sr);
                    }
                }
                else
                {
                    sr = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroup_").SingleOrDefault();
                    if (sr == null)
                    {
                        sr = new SetRefInfo();
                        sr.JointSetPath_ = rspecs.mapSchema("dbo");
                        sr.JointSetName_ = "UserGroups";
                        sr.JointKeys_ = new String[] { "ParentID" };
                        sr.CurrSetPath_ = rspecs.mapSchema("dbo");
                        sr.CurrSetName_ = "UserGroups";
                        sr.CurrKeys_ = new String[] { "ID" };
                        sr.MemberRef = "_UserGroup_";
                        joins.CurrentRef.ChildRefs.Add(sr);
                        sr.ParentRef = joins.CurrentRef;
                    }
                }

                br = joins.CurrentRef;
                joins.CurrentRef = sr;
                sr.SetRef = Repo;
                sqlexpr.CurrentPath = sr.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String strexpr;
                // The nested UserGroupFilter runs its own SqlChainTrans under this node. It can
                // follow yet another lead with the same find-or-add and save-and-restore steps.
                _UserGroup.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroup"), strexpr) : "";
                joins.CurrentRef = br;
            }
            else
                base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
    }
}
