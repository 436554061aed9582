/*
 * Builds and translates filter expressions over Application_ entities: the constructor fills a
 * list of selectable predicates, namely three column predicates on dbo.Applications, twelve
 * navigation leads that end in a dot and, for a top-level filter only, sub-expression and negation
 * entries. When a lead such as "Role." is chosen, GetFilter creates the matching child filter
 * once, keeps it and links it back through OutterExpr. ChainTrans turns the first non-null child
 * filter, in a fixed order, into a LINQ Any call over the related collection. SqlChainTrans
 * instead registers or reuses a join node in the shared SetRefTree, makes it current while the
 * child writes its SQL, then restores the previous node. When no child filter has been created,
 * both methods hand the work to the FilterExpr base implementation.
 */
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Serializable filter node for Application_ rows. Its state is the two option lists and twelve
    /// lazily created child filters, one per related set, which the two translation methods inspect
    /// in one fixed order.
    /// </summary>
    [Serializable]
    public class Application_Filter : FilterExpr
    {
        /// <summary>
        /// Option list built once by the constructor and returned by Options whenever no unary
        /// operator applies. A top-level filter holds 17 entries (3 columns, 12 leads, "(" and
        /// "!"); a member-access filter holds 15 because the last two are left out.
        /// </summary>
        List<PredicateMap> _options = null;

        /// <summary>
        /// Delegates with MemberOpts false, so a filter built this way gets the sub-expression and
        /// negation entries. Both CreateNew overloads use this constructor, so a node they produce
        /// is always top-level, whatever node it came from.
        /// </summary>
        public Application_Filter()
            : this(false)
        {

        }

        /// <summary>
        /// Child filter slots, one per related entity set. Each stays null until GetFilter is
        /// called with its lead string; from then on it is reused, and a non-null slot is what
        /// makes ChainTrans and SqlChainTrans take that slot's branch.
        /// </summary>
        AnnouncementFilter __Announcement = null;

        CommunicationFilter __Communication = null;

        EventCalendarFilter __EventCalendar = null;

        MemberNotificationFilter __MemberNotification = null;

        RoleFilter __Role = null;

        ShortMessageFilter __ShortMessage = null;

        SignalRHostStateFilter __SignalRHostState = null;

        SignalRMessageFilter __SignalRMessage = null;

        UserAppMemberFilter __UserAppMember = null;

        UserDetailFilter __UserDetail = null;

        UserGroupFilter __UserGroup = null;

        UserProfileFilter __UserProfile = null;

        /// <summary>
        /// Set to typeof(Application_) in the constructor; nothing else in this class reads or
        /// changes it.
        /// </summary>
        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts is true when this filter is reached through a parent's navigation lead, as
        /// GetFilter in these classes does with new XxxFilter(true). It decides whether the "(" and
        /// "!" options are offered, and it ends up in MemberAccess.
        /// </summary>
        public Application_Filter(bool MemberOpts)
        {
            // Each instance gets its own list, so predicates are never shared between filter nodes
            // and Parent_ below can point at this instance.
            _options = new List<PredicateMap>();
            EntityType = typeof(Application_);

            PredicateMap v1;

            // Column predicate for ID. It is declared with CLR type System.String although xType_
            // says GUID and the column is uniqueidentifier, so callers compare IDs as strings. Of
            // the three columns, only DisplayName passes true as the seventh constructor argument.
            StringPredicate p1 = new StringPredicate("dbo", "Applications", typeof(Application_), typeof(System.String), "ID", "ID", false, false);
            // xType_ and dbType_ travel with the predicate as type metadata; ID is the only column
            // whose database type carries NOT NULL here.
            p1.xType_ = "GUID";
            p1.dbType_ = "UniqueIdentifier NOT NULL";
            // Parent_ links the predicate back to this filter node, so the same wiring is repeated
            // for each of the three columns.
            p1.Parent_ = this;
            // The map records schema, table, a key and the text a caller selects by. For plain
            // columns the last two strings are equal ("ID", "ID"); for navigation entries they
            // differ.
            v1 = new PredicateMap("dbo", "Applications", "ID", "ID", p1);
            _options.Add(v1);
            // Name is a non-key NVarChar column with the same constructor flags as ID.
            StringPredicate p2 = new StringPredicate("dbo", "Applications", typeof(Application_), typeof(System.String), "Name", "Name", false, false);
            p2.xType_ = "String";
            p2.dbType_ = "NVarChar";
            p2.Parent_ = this;
            v1 = new PredicateMap("dbo", "Applications", "Name", "Name", p2);
            _options.Add(v1);
            // DisplayName is also NVarChar but differs from Name in the seventh constructor
            // argument, which is true.
            StringPredicate p3 = new StringPredicate("dbo", "Applications", typeof(Application_), typeof(System.String), "DisplayName", "DisplayName", true, false);
            p3.xType_ = "String";
            p3.dbType_ = "NVarChar";
            p3.Parent_ = this;
            v1 = new PredicateMap("dbo", "Applications", "DisplayName", "DisplayName", p3);
            _options.Add(v1);
            // Navigation entries carry no predicate (null). The key ends in "Dot" and the select
            // text ends in ".", and that text is exactly what IsParentAccess and GetFilter match.
            // All twelve follow this pattern in the same order that ChainTrans and SqlChainTrans
            // test the slots.
            v1 = new PredicateMap("dbo", "Applications", "AnnouncementDot", "Announcement.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "CommunicationDot", "Communication.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "EventCalendarDot", "EventCalendar.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "MemberNotificationDot", "MemberNotification.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "RoleDot", "Role.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "ShortMessageDot", "ShortMessage.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "SignalRHostStateDot", "SignalRHostState.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "SignalRMessageDot", "SignalRMessage.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "UserAppMemberDot", "UserAppMember.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "UserDetailDot", "UserDetail.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "UserGroupDot", "UserGroup.", null);
            _options.Add(v1);
            v1 = new PredicateMap("dbo", "Applications", "UserProfileDot", "UserProfile.", null);
            _options.Add(v1);
            // Sub-expression entry, offered only on a top-level filter. Example: new
            // Application_Filter(true) skips both this block and the next, so its list ends at
            // "UserProfile.".
            if (!MemberOpts)
            {
                v1 = new PredicateMap("dbo", "Applications", "", "(", null);
                v1.Description = "Sub-expression";
                _options.Add(v1);
            }
            // Negation entry, under the same condition as the block above but added in its own
            // block, which makes "!" the last entry of a top-level list, after "(".
            if (!MemberOpts)
            {
                v1 = new PredicateMap("dbo", "Applications", "", "!", null);
                v1.Description = "Not";
                _options.Add(v1);
            }

            // _alterOptions is inherited, not declared here. It is rebuilt per instance and holds
            // only the "(" entry for a top-level filter, or nothing at all for a member-access
            // filter; Options returns it while a unary operator is pending.
            _alterOptions = new List<PredicateMap>();
            if (!MemberOpts)
            {
                v1 = new PredicateMap("dbo", "Applications", "", "(", null);
                v1.Description = "Sub-expression";
                _alterOptions.Add(v1);
            }

            // Assigned after both lists are filled, so the base sees the final flag once
            // construction ends.
            MemberAccess = MemberOpts;
        }

        #region Optional Sub-Filters

        /// <summary>
        /// Protected wrappers over the slot fields. GetFilter creates through them and the
        /// translation methods test them for null; a subclass may override neither, but it can
        /// replace or clear a slot through them, which changes the branch the translators take.
        /// </summary>
        protected AnnouncementFilter _Announcement
        {
            get { return __Announcement; }
            set { __Announcement = value; }
        }

        protected CommunicationFilter _Communication
        {
            get { return __Communication; }
            set { __Communication = value; }
        }

        protected EventCalendarFilter _EventCalendar
        {
            get { return __EventCalendar; }
            set { __EventCalendar = value; }
        }

        protected MemberNotificationFilter _MemberNotification
        {
            get { return __MemberNotification; }
            set { __MemberNotification = value; }
        }

        protected RoleFilter _Role
        {
            get { return __Role; }
            set { __Role = value; }
        }

        protected ShortMessageFilter _ShortMessage
        {
            get { return __ShortMessage; }
            set { __ShortMessage = value; }
        }

        protected SignalRHostStateFilter _SignalRHostState
        {
            get { return __SignalRHostState; }
            set { __SignalRHostState = value; }
        }

        protected SignalRMessageFilter _SignalRMessage
        {
            get { return __SignalRMessage; }
            set { __SignalRMessage = value; }
        }

        protected UserAppMemberFilter _UserAppMember
        {
            get { return __UserAppMember; }
            set { __UserAppMember = value; }
        }

        protected UserDetailFilter _UserDetail
        {
            get { return __UserDetail; }
            set { __UserDetail = value; }
        }

        protected UserGroupFilter _UserGroup
        {
            get { return __UserGroup; }
            set { __UserGroup = value; }
        }

        protected UserProfileFilter _UserProfile
        {
            get { return __UserProfile; }
            set { __UserProfile = value; }
        }

        #endregion

        /// <summary>
        /// Returns a fresh top-level filter that keeps only the EOF flag. No child filters, options
        /// state or operators are copied over.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new Application_Filter() { EOF = EOF };
        }

        /// <summary>
        /// Same as the overload above, plus IsHost set from the argument. The result is typed as
        /// FilterExpr so callers can use it directly as a host expression.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new Application_Filter() { IsHost = host, EOF = EOF };
        }

        /// <summary>
        /// Chooses between the two lists. If childUop is set, or Uop is set while this node is not
        /// a group, the reduced _alterOptions list is returned. Example: a top-level node with Uop
        /// set and IsGroup false offers just "(", while the same node with neither operator set
        /// offers all 17 entries.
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
        /// Returns true for exactly the twelve navigation lead strings, compared by ordinal string
        /// equality, so case and the trailing dot matter. "Role." gives true, while "Role", "role."
        /// or "ID" give false; a null Lead also gives false because string == does not throw on
        /// null.
        /// </summary>
        public override bool IsParentAccess(string Lead)
        {
            if (Lead == "Announcement." || Lead == "Communication." || Lead == "EventCalendar." || Lead == "MemberNotification." || Lead == "Role." || Lead == "ShortMessage." || Lead == "SignalRHostState." || Lead == "SignalRMessage." || Lead == "UserAppMember." || Lead == "UserDetail." || Lead == "UserGroup." || Lead == "UserProfile.")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Lazily creates and returns the child filter for a lead string. Repeated calls with the
        /// same lead return the same instance, so conditions added to it build up. A lead that is
        /// not one of the twelve, including "(" and "!", yields null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            if (Lead == "Announcement.")
            {
                if (_Announcement == null)
                {
                    // The child is built with MemberOpts true, so its own top-level list has no
                    // "(" or "!" entries, and OutterExpr lets it reach this parent. Every branch
                    // below repeats this create-then-link order.
                    _Announcement = new AnnouncementFilter(true);
                    _Announcement.OutterExpr = this;
                }
                return _Announcement;
            }
            if (Lead == "Communication.")
            {
                if (_Communication == null)
                {
                    _Communication = new CommunicationFilter(true);
                    _Communication.OutterExpr = this;
                }
                return _Communication;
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
            if (Lead == "MemberNotification.")
            {
                if (_MemberNotification == null)
                {
                    _MemberNotification = new MemberNotificationFilter(true);
                    _MemberNotification.OutterExpr = this;
                }
                return _MemberNotification;
            }
            if (Lead == "Role.")
            {
                if (_Role == null)
                {
                    _Role = new RoleFilter(true);
                    _Role.OutterExpr = this;
                }
                return _Role;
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
            if (Lead == "SignalRHostState.")
            {
                if (_SignalRHostState == null)
                {
                    _SignalRHostState = new SignalRHostStateFilter(true);
                    _SignalRHostState.OutterExpr = this;
                }
                return _SignalRHostState;
            }
            if (Lead == "SignalRMessage.")
            {
                if (_SignalRMessage == null)
                {
                    _SignalRMessage = new SignalRMessageFilter(true);
                    _SignalRMessage.OutterExpr = this;
                }
                return _SignalRMessage;
            }
            if (Lead == "UserAppMember.")
            {
                if (_UserAppMember == null)
                {
                    _UserAppMember = new UserAppMemberFilter(true);
                    _UserAppMember.OutterExpr = this;
                }
                return _UserAppMember;
            }
            if (Lead == "UserDetail.")
            {
                if (_UserDetail == null)
                {
                    _UserDetail = new UserDetailFilter(true);
                    _UserDetail.OutterExpr = this;
                }
                return _UserDetail;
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
            if (Lead == "UserProfile.")
            {
                if (_UserProfile == null)
                {
                    _UserProfile = new UserProfileFilter(true);
                    _UserProfile.OutterExpr = this;
                }
                return _UserProfile;
            }
            return null;
        }

        /// <summary>
        /// Translates the active child filter into a LINQ expression. d is the expression for the
        /// Application_ being tested; p, when non-null, is used as the source instead of d. The
        /// slots are checked in the order declared and only the first non-null one is translated:
        /// if both Role and UserGroup filters exist, only the Role condition is produced here. With
        /// no slot set, the base class handles d and p.
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            MemberExpression dm;
            bool isqryable;
            string extentexpr;

            if (_Announcement != null)
            {
                // The related collection is reached through a member named after the set plus
                // "Enum". dm is always taken from d, even when p supplies the source, because dm's
                // static type alone decides between Enumerable and Queryable.
                if (p != null) p = Expression.PropertyOrField(p, "AnnouncementEnum");
                dm = Expression.PropertyOrField(d, "AnnouncementEnum");
                // Looks for an interface whose simple name is exactly "IQueryable". Generic
                // IQueryable<T> is named "IQueryable`1" and does not match by itself, but every
                // IQueryable<T> also implements the non-generic IQueryable, so queryable sources
                // still count.
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                // The child filter builds its predicate body against a new parameter x of the
                // element type, passing null for its own alternative source. extentexpr receives
                // the child's readable text even when translatestr is false.
                var px = Expression.Parameter(typeof(Announcement), "x");
                var ex = _Announcement.Output(px, null, translatestr, out extentexpr);
                // Wraps the child body as x => body. For the Queryable overload, whose second
                // parameter is Expression<Func<,>>, Expression.Call quotes this lambda
                // automatically; for Enumerable it is passed as a plain delegate lambda.
                var l = Expression.Lambda<Func<Announcement, bool>>(ex, px);
                // fld is the collection the Any call runs over: p's member when p was given,
                // otherwise d's member.
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    // Finds Enumerable.Any<T>(IEnumerable<T>, Func<T,bool>) by shape. Enumerable
                    // has a one-parameter Any and a two-parameter one, and the checks leave just
                    // the latter. Single throws if the match count is not exactly one, then the
                    // method is closed over Announcement.
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Announcement) });
                }
                else
                {
                    // Same lookup on Queryable, keeping the overload whose first parameter is
                    // IQueryable<> and second is Expression<>, so a queryable source keeps the
                    // predicate as an expression tree.
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Announcement) });
                }
                // Static call, with a null instance, giving an expression that is true when at
                // least one related Announcement satisfies the child filter, and false for an
                // empty collection.
                var call = Expression.Call(null, met, fld, l);
                // The readable text wraps the localized set name and the child's text with
                // MemberAccessFmt. When translatestr is false the output string is empty, but the
                // child was still asked for its text above.
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), extentexpr) : "";
                return call;
            }
            else
            if (_Communication != null)
            {
                // Communication branch: reached only when the Announcement slot is null. It
                // follows the same steps, using the CommunicationEnum member and the Communication
                // element type.
                if (p != null) p = Expression.PropertyOrField(p, "CommunicationEnum");
                dm = Expression.PropertyOrField(d, "CommunicationEnum");
                // Example: if CommunicationEnum is typed as an IQueryable<Communication>, this is
                // true and the result is Queryable.Any(fld, x => ...); if it is typed only as
                // IEnumerable<Communication>, Enumerable.Any is used.
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(Communication), "x");
                var ex = _Communication.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<Communication, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Communication) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Communication) });
                }
                var call = Expression.Call(null, met, fld, l);
                // The resource key passed to TranslateResource is the bare set name, without the
                // dot used as the lead string.
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication"), extentexpr) : "";
                return call;
            }
            else
            if (_EventCalendar != null)
            {
                // EventCalendar branch, taken only when the two slots above are null. It uses the
                // EventCalendarEnum member and the EventCalendar element type.
                if (p != null) p = Expression.PropertyOrField(p, "EventCalendarEnum");
                dm = Expression.PropertyOrField(d, "EventCalendarEnum");
                // As before, the interface check runs on d's member type, not on p's, even when p
                // is the source of the call.
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(EventCalendar), "x");
                var ex = _EventCalendar.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<EventCalendar, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(EventCalendar) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), extentexpr) : "";
                return call;
            }
            else
            if (_MemberNotification != null)
            {
                // MemberNotification branch: reads MemberNotificationEnum and builds Any over
                // MemberNotification elements with the child's predicate.
                if (p != null) p = Expression.PropertyOrField(p, "MemberNotificationEnum");
                dm = Expression.PropertyOrField(d, "MemberNotificationEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(MemberNotification), "x");
                // The child's Output receives the same translatestr flag, so text translation
                // happens throughout the nested filters or nowhere.
                var ex = _MemberNotification.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<MemberNotification, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(MemberNotification) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(MemberNotification) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification"), extentexpr) : "";
                return call;
            }
            else
            if (_Role != null)
            {
                // Role branch: reads RoleEnum and closes Any over Role. Example: after
                // GetFilter("Role.") with a condition added to the child, ChainTrans(d, null,
                // false, out s) returns Any(d.RoleEnum, x => condition) and s is empty.
                if (p != null) p = Expression.PropertyOrField(p, "RoleEnum");
                dm = Expression.PropertyOrField(d, "RoleEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(Role), "x");
                var ex = _Role.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<Role, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Role) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(Role) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Role"), extentexpr) : "";
                return call;
            }
            else
            if (_ShortMessage != null)
            {
                // ShortMessage branch: reads ShortMessageEnum; a child filter with no conditions
                // still produces an Any call, with whatever body its Output returns.
                if (p != null) p = Expression.PropertyOrField(p, "ShortMessageEnum");
                dm = Expression.PropertyOrField(d, "ShortMessageEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(ShortMessage), "x");
                var ex = _ShortMessage.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<ShortMessage, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(ShortMessage) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), extentexpr) : "";
                return call;
            }
            else
            if (_SignalRHostState != null)
            {
                // SignalRHostState branch: reads SignalRHostStateEnum and closes both Any lookups
                // over SignalRHostState.
                if (p != null) p = Expression.PropertyOrField(p, "SignalRHostStateEnum");
                dm = Expression.PropertyOrField(d, "SignalRHostStateEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(SignalRHostState), "x");
                var ex = _SignalRHostState.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<SignalRHostState, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(SignalRHostState) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(SignalRHostState) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("SignalRHostState"), extentexpr) : "";
                return call;
            }
            else
            if (_SignalRMessage != null)
            {
                // SignalRMessage branch: reads SignalRMessageEnum. Because the slots are checked
                // in order, it runs only when every slot declared before it is still null.
                if (p != null) p = Expression.PropertyOrField(p, "SignalRMessageEnum");
                dm = Expression.PropertyOrField(d, "SignalRMessageEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(SignalRMessage), "x");
                var ex = _SignalRMessage.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<SignalRMessage, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(SignalRMessage) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(SignalRMessage) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("SignalRMessage"), extentexpr) : "";
                return call;
            }
            else
            if (_UserAppMember != null)
            {
                // UserAppMember branch: reads UserAppMemberEnum and closes Any over UserAppMember.
                if (p != null) p = Expression.PropertyOrField(p, "UserAppMemberEnum");
                dm = Expression.PropertyOrField(d, "UserAppMemberEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(UserAppMember), "x");
                var ex = _UserAppMember.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<UserAppMember, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserAppMember) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserAppMember) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMember"), extentexpr) : "";
                return call;
            }
            else
            if (_UserDetail != null)
            {
                // UserDetail branch: reads UserDetailEnum and closes Any over UserDetail.
                if (p != null) p = Expression.PropertyOrField(p, "UserDetailEnum");
                dm = Expression.PropertyOrField(d, "UserDetailEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(UserDetail), "x");
                var ex = _UserDetail.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<UserDetail, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserDetail) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserDetail) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserDetail"), extentexpr) : "";
                return call;
            }
            else
            if (_UserGroup != null)
            {
                // UserGroup branch: reads UserGroupEnum and closes Any over UserGroup.
                if (p != null) p = Expression.PropertyOrField(p, "UserGroupEnum");
                dm = Expression.PropertyOrField(d, "UserGroupEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(UserGroup), "x");
                var ex = _UserGroup.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<UserGroup, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserGroup) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserGroup) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroup"), extentexpr) : "";
                return call;
            }
            else
            if (_UserProfile != null)
            {
                // UserProfile branch, the last slot. When it is also null, control falls to the
                // base class's ChainTrans with the unchanged arguments.
                if (p != null) p = Expression.PropertyOrField(p, "UserProfileEnum");
                dm = Expression.PropertyOrField(d, "UserProfileEnum");
                isqryable = dm.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                var px = Expression.Parameter(typeof(UserProfile), "x");
                var ex = _UserProfile.Output(px, null, translatestr, out extentexpr);
                var l = Expression.Lambda<Func<UserProfile, bool>>(ex, px);
                var fld = p == null ? dm : p;
                MethodInfo met;
                if (!isqryable)
                {
                    var ms = typeof(Enumerable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserProfile) });
                }
                else
                {
                    var ms = typeof(Queryable).GetMethods();
                    met = ms
                            .Where(m => m.Name == "Any"
                                        && m.GetParameters().Length == 2
                                        && m.IsGenericMethod
                                        && m.GetParameters()[0].ParameterType.IsGenericType
                                        && m.GetParameters()[1].ParameterType.IsGenericType
                                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                                        && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single()
                            .MakeGenericMethod(new Type[] { typeof(UserProfile) });
                }
                var call = Expression.Call(null, met, fld, l);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfile"), extentexpr) : "";
                return call;
            }
            else
                return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// SQL counterpart of ChainTrans, using the same slot order. For the first non-null child
        /// slot, it finds or creates a join node that links a child table's ApplicationID to
        /// Applications.ID, makes that node current while the child writes its SQL into sqlexpr,
        /// then restores the previous node. expr receives the readable text, or an empty string
        /// when translatestr is false.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            Application_RepoBase repo;
            Application_ cref;

            if (_Announcement != null)
            {
                // Every navigation branch sets UniqueRequired to true on the shared join tree;
                // this class never sets it back to false.
                joins.UniqueRequired = true;
                // The current DB context must be a MembershipPlusRepoBase: the as cast gives null
                // otherwise, and the call on it then throws. The repository created here is stored
                // in the join node's SetRef further down.
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                // When the caller passes an Application_ instance, its Announcements collection is
                // set to null. A null entity, or one of another type, is left untouched.
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.Announcements = null;
                }
                SetRefInfo info;
                // With no current join node, the lookup is at root level; otherwise it is among
                // the current node's children. A node is added only when the lookup finds none, so
                // each level holds at most one node per MemberRef and SingleOrDefault does not see
                // duplicates.
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (info == null)
                    {
                        // A new root node describes the join dbo.Announcements.ApplicationID =
                        // dbo.Applications.ID, with both schema names passed through
                        // rspecs.mapSchema so the physical schema can differ from "dbo".
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Announcements";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        // MemberRef is the set name wrapped in underscores. It is the key both
                        // lookups use, so it must stay equal to the string in the Where clauses
                        // above.
                        info.MemberRef = "_Announcement_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    // Nested case: this join belongs under whatever node is current, so a second
                    // navigation under the same parent reuses its child instead of adding another.
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Announcement_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Announcements";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_Announcement_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        // A nested node records its parent. Root nodes get no ParentRef, which
                        // makes GetRefPath below depend on whether the node was created at root or
                        // nested level.
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                // The previous current node is saved so it can be restored after the child runs.
                // While the child's ToSql runs, this node is current, so any join the child adds
                // nests beneath it.
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                // The SQL path is built from the node's reference path joined with "_", plus a
                // trailing dot, and is set before the child's ToSql so that call runs with it;
                // PathAppended is raised at the same time.
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                // The child receives a null entity, so nothing on related entities is cleared at
                // this level; its readable text comes back in extentexpr.
                _Announcement.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Announcement"), extentexpr) : "";
                // Restoring the saved node lets a later sibling translation attach its joins at
                // the level this call started from.
                joins.CurrentRef = jref;
            }
            else
            if (_Communication != null)
            {
                // Communication branch of the SQL path: same steps, joining
                // dbo.Communications.ApplicationID to Applications.ID under the key
                // "_Communication_", and clearing an Application_ entity's Communications.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.Communications = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    // Because a root node is reused by MemberRef, translating two Communication
                    // conditions at root level shares one join node instead of joining the table
                    // twice.
                    info = joins.RefRoots.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Communications";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_Communication_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Communications";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_Communication_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _Communication.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_EventCalendar != null)
            {
                // EventCalendar branch. Its joint set name is the singular "EventCalendar", unlike
                // the plural table names in the other branches, so changing it would change the
                // table the join points at.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    // The Application_ property cleared here is EventCalendars, even though the
                    // joint set name above is singular.
                    cref.EventCalendars = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "EventCalendar";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_EventCalendar_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_EventCalendar_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "EventCalendar";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_EventCalendar_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _EventCalendar.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("EventCalendar"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_MemberNotification != null)
            {
                // MemberNotification branch: joins dbo.MemberNotifications on ApplicationID under
                // "_MemberNotification_" and clears MemberNotifications on a passed Application_.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.MemberNotifications = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "MemberNotifications";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_MemberNotification_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberNotification_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "MemberNotifications";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_MemberNotification_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                // Same save, switch and restore of the current join node as in the other branches;
                // the child's joins nest under the MemberNotification node.
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _MemberNotification.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotification"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_Role != null)
            {
                // Role branch: joins dbo.Roles.ApplicationID to Applications.ID under "_Role_".
                // Example: with no current node and an empty tree, one root node is added; a
                // second call reuses it.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    // Roles on a passed Application_ is set to null before the SQL is produced.
                    cref.Roles = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_Role_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Roles";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_Role_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Role_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "Roles";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_Role_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _Role.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Role"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_ShortMessage != null)
            {
                // ShortMessage branch: joins dbo.ShortMessages on ApplicationID under
                // "_ShortMessage_" and clears ShortMessages on a passed Application_.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.ShortMessages = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "ShortMessages";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_ShortMessage_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "ShortMessages";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_ShortMessage_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _ShortMessage.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_SignalRHostState != null)
            {
                // SignalRHostState branch: joins dbo.SignalRHostStates on ApplicationID under
                // "_SignalRHostState_".
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.SignalRHostStates = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_SignalRHostState_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "SignalRHostStates";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_SignalRHostState_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_SignalRHostState_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "SignalRHostStates";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_SignalRHostState_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _SignalRHostState.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("SignalRHostState"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_SignalRMessage != null)
            {
                // SignalRMessage branch: joins dbo.SignalRMessages on ApplicationID under
                // "_SignalRMessage_" and clears SignalRMessages on a passed Application_.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.SignalRMessages = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_SignalRMessage_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "SignalRMessages";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_SignalRMessage_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_SignalRMessage_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "SignalRMessages";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_SignalRMessage_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _SignalRMessage.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("SignalRMessage"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_UserAppMember != null)
            {
                // UserAppMember branch: joins dbo.UserAppMembers on ApplicationID under
                // "_UserAppMember_".
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.UserAppMembers = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_UserAppMember_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserAppMembers";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserAppMember_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAppMember_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserAppMembers";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserAppMember_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                // The child UserAppMember filter writes its SQL while the UserAppMember node is
                // current, so any navigation inside it becomes a child of that node.
                _UserAppMember.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMember"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_UserDetail != null)
            {
                // UserDetail branch: joins dbo.UserDetails on ApplicationID under "_UserDetail_"
                // and clears UserDetails on a passed Application_.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.UserDetails = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_UserDetail_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserDetails";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserDetail_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserDetail_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserDetails";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserDetail_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _UserDetail.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserDetail"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_UserGroup != null)
            {
                // UserGroup branch: joins dbo.UserGroups on ApplicationID under "_UserGroup_".
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.UserGroups = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_UserGroup_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserGroups";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserGroup_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroup_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserGroups";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserGroup_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _UserGroup.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroup"), extentexpr) : "";
                joins.CurrentRef = jref;
            }
            else
            if (_UserProfile != null)
            {
                // UserProfile branch, the last slot checked. If it is also null, the base class's
                // SqlChainTrans receives the original arguments, including the entity, which is
                // untouched on that path.
                joins.UniqueRequired = true;
                repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateApplication_Repo();
                cref = entity as Application_;
                if (cref != null)
                {
                    cref.UserProfiles = null;
                }
                SetRefInfo info;
                if (joins.CurrentRef == null)
                {
                    info = joins.RefRoots.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserProfiles";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserProfile_";
                        joins.RefRoots.Add(info);
                    }
                }
                else
                {
                    info = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
                    if (info == null)
                    {
                        info = new SetRefInfo();
                        info.JointSetPath_ = rspecs.mapSchema("dbo");
                        info.JointSetName_ = "UserProfiles";
                        info.JointKeys_ = new string[] { "ApplicationID" };
                        info.CurrSetPath_ = rspecs.mapSchema("dbo");
                        info.CurrSetName_ = "Applications";
                        info.CurrKeys_ = new string[] { "ID" };
                        info.MemberRef = "_UserProfile_";
                        joins.CurrentRef.ChildRefs.Add(info);
                        info.ParentRef = joins.CurrentRef;
                    }
                }
                var jref = joins.CurrentRef;
                joins.CurrentRef = info;
                info.SetRef = repo;
                sqlexpr.CurrentPath = info.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                String extentexpr;
                _UserProfile.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out extentexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfile"), extentexpr) : "";
                // After this restore, the join tree keeps the new or reused UserProfile node,
                // while CurrentRef is back to what the caller had set.
                joins.CurrentRef = jref;
            }
            else
                base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
    }
}
