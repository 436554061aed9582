/*
 * Builds and translates query filters over Role records. The constructor registers one predicate
 * entry per Role column plus navigation leads. GetFilter lazily creates a nested filter when a
 * navigation lead is followed and stores it in one of six private fields, reusing it on later
 * calls. ChainTrans turns the first non-null nested filter into a LINQ expression tree, and
 * SqlChainTrans turns it into a SQL join plus condition. Both test the fields in the same fixed
 * order and defer to the base FilterExpr when none is set. SqlChainTrans also moves the shared
 * join tree's CurrentRef down for the nested call and restores it afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter node for Role entities. An instance built with MemberOpts true acts as a nested
	/// filter reached through a navigation lead, and it leaves out the grouping and negation
	/// options.
	/// </summary>
	public class RoleFilter : FilterExpr
	{
        /// <summary>
        /// Predicate choices offered in the normal state, filled once by the constructor. Options
        /// decides when the alternative list is returned instead.
        /// </summary>
        private List<PredicateMap> _options;
        /// <summary>
        /// The parameterless form builds a top-level filter: MemberOpts is false, so the
        /// sub-expression and Not entries are included.
        /// </summary>
        public RoleFilter()
            : this(false)
        { }
        /// <summary>
        /// Cached nested filters, one per navigation lead, created on demand by GetFilter and null
        /// until then. A non-null field tells ChainTrans and SqlChainTrans that the expression
        /// navigates through that member.
        /// </summary>
        private Application_Filter __Application_Ref = null;
        private RoleFilter __UpperRef = null;
        private RoleFilter __Role = null;
        private UserGroupAdminRoleFilter __UserGroupAdminRole = null;
        private UsersInRoleFilter __UsersInRole = null;
        private UsersRoleHistoryFilter __UsersRoleHistory = null;
        /// <summary>
        /// Set to typeof(Role) by the constructor.
        /// </summary>
        protected Type EntityType = null;
        /// <summary>
        /// MemberOpts true marks a filter nested under another one; GetFilter always passes true.
        /// The flag decides whether the grouping and negation entries are added, and it is copied
        /// into MemberAccess at the end.
        /// </summary>
        public RoleFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(Role);
            PredicateMap pm;
            // Each column gets a typed predicate whose Parent_ points back to this filter, then it
            // is wrapped in a PredicateMap keyed by the column name. The delegate converts user
            // text into the column type. int.Parse throws FormatException on text such as "abc"
            // and OverflowException on "3000000000", which is beyond Int32 range.
            NumericPredicate pred2 = new NumericPredicate("dbo", "Roles", typeof(Role), typeof(int), "ID", "ID", false, false, delegate(string v) { return int.Parse(v); });
            pred2.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "ID", "ID", pred2);
            _options.Add(pm);
            // String columns also record a logical type in xType_ and a database type in dbType_,
            // assigned after construction.
            StringPredicate pred3 = new StringPredicate("dbo", "Roles", typeof(Role), typeof(string), "RoleName", "RoleName", false, false);
            pred3.xType_ = "String";
            pred3.dbType_ = "NVarChar";
            pred3.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "RoleName", "RoleName", pred3);
            _options.Add(pm);
            BoolPredicate pred5 = new BoolPredicate("dbo", "Roles", typeof(Role), typeof(bool), "CanBeDeleted", "CanBeDeleted", false, false);
            pred5.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "CanBeDeleted", "CanBeDeleted", pred5);
            _options.Add(pm);
            NumericPredicate pred6 = new NumericPredicate("dbo", "Roles", typeof(Role), typeof(int), "RolePriority", "RolePriority", false, false, delegate(string v) { return int.Parse(v); });
            pred6.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "RolePriority", "RolePriority", pred6);
            _options.Add(pm);
            // Description and DisplayName pass true as the first of the two boolean arguments,
            // unlike RoleName. ParentID further down passes true for both.
            StringPredicate pred7 = new StringPredicate("dbo", "Roles", typeof(Role), typeof(string), "Description", "Description", true, false);
            pred7.xType_ = "String";
            pred7.dbType_ = "NVarChar";
            pred7.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "Description", "Description", pred7);
            _options.Add(pm);
            StringPredicate pred8 = new StringPredicate("dbo", "Roles", typeof(Role), typeof(string), "DisplayName", "DisplayName", true, false);
            pred8.xType_ = "String";
            pred8.dbType_ = "NVarChar";
            pred8.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "DisplayName", "DisplayName", pred8);
            _options.Add(pm);
            // ApplicationID uses a StringPredicate, so the value is handled as text even though
            // xType_ and dbType_ mark it as a GUID column.
            StringPredicate pred9 = new StringPredicate("dbo", "Roles", typeof(Role), typeof(string), "ApplicationID", "ApplicationID", false, false);
            pred9.xType_ = "GUID";
            pred9.dbType_ = "UniqueIdentifier NOT NULL";
            pred9.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "ApplicationID", "ApplicationID", pred9);
            _options.Add(pm);
            // ParentID is int?, so parsing uses TryParse: "12" yields 12, while "" or "abc" yields
            // null instead of throwing.
            NumericPredicate pred10 = new NumericPredicate("dbo", "Roles", typeof(Role), typeof(int?), "ParentID", "ParentID", true, true, delegate(string v) { int tv; if (int.TryParse(v, out tv)) return tv; else return (int?)null; });
            pred10.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "ParentID", "ParentID", pred10);
            _options.Add(pm);
            // Entries with a null predicate and a lead ending in '.' are navigation points rather
            // than conditions. Their second string matches the leads that IsParentAccess and
            // GetFilter recognise.
            pm = new PredicateMap("dbo", "Roles", "Application_RefDot", "Application_Ref.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "Roles", "UpperRefDot", "UpperRef.", null);
            _options.Add(pm);
            // UpperRef is also offered as an object-level predicate tied to the ParentID key. This
            // sits beside the UpperRef. lead, which navigates into the parent's own columns.
            ObjectPredicate pred = new ObjectPredicate("dbo", "Roles", typeof(Role), typeof(Role), "UpperRef", "UpperRef", "ParentID", "ParentID", true, false);
            pred.Parent_ = this;
            pm = new PredicateMap("dbo", "Roles", "UpperRef", "UpperRef", pred);
            _options.Add(pm);
            // The Role., UserGroupAdminRole., UsersInRole. and UsersRoleHistory. leads point into
            // collections. ChainTrans turns each into an Any call over the matching ...Enum
            // property.
            pm = new PredicateMap("dbo", "Roles", "RoleDot", "Role.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "Roles", "UserGroupAdminRoleDot", "UserGroupAdminRole.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "Roles", "UsersInRoleDot", "UsersInRole.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "Roles", "UsersRoleHistoryDot", "UsersRoleHistory.", null);
            _options.Add(pm);
            // Only top-level filters offer grouping '(' and negation '!'; nested filters created
            // by GetFilter skip both.
            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "Roles", "", "(", null);
                pm.Description = "Sub-expression";
                _options.Add(pm);
            }
            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "Roles", "", "!", null);
                pm.Description = "Not";
                _options.Add(pm);
            }
            // A new list is created on every construction. For a nested filter it stays empty, so
            // a nested filter in the alternative state offers no choices.
            _alterOptions = new List<PredicateMap>();
            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "Roles", "", "(", null);
                pm.Description = "Sub-expression";
                _alterOptions.Add(pm);
            }
            // MemberAccess is assigned last, after both option lists are complete.
            MemberAccess = MemberOpts;
        }
        /// <summary>
        /// Plain accessors over the cached nested filters. GetFilter writes through them and the
        /// two translation methods read them.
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
        protected RoleFilter _UpperRef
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
        protected RoleFilter _Role
        {
            get
            {
                return __Role;
            }
            set
            {
                __Role = value;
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
        protected UsersInRoleFilter _UsersInRole
        {
            get
            {
                return __UsersInRole;
            }
            set
            {
                __UsersInRole = value;
            }
        }
        protected UsersRoleHistoryFilter _UsersRoleHistory
        {
            get
            {
                return __UsersRoleHistory;
            }
            set
            {
                __UsersRoleHistory = value;
            }
        }
        /// <summary>
        /// Creates a fresh top-level RoleFilter that copies only EOF. Cached nested filters and
        /// option state are not carried over.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new RoleFilter() { EOF = EOF };
        }
        /// <summary>
        /// Same as CreateNew() but also sets IsHost from the argument.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new RoleFilter() { IsHost = host, EOF = EOF };
        }
        /// <summary>
        /// Returns the reduced list when a child unary operator is present, or when a unary
        /// operator is present and this node is not a group. Otherwise it returns the full column
        /// list. For a top-level filter the reduced list holds only the sub-expression entry.
        /// </summary>
        public override List<PredicateMap> Options
        {
            get
            {
                if (childUop != null || (Uop != null && !IsGroup))
                    return _alterOptions;
                return _options;
            }
        }
        /// <summary>
        /// True for exactly the six navigation leads that GetFilter handles. The trailing dot is
        /// part of each match, so "UpperRef" without it returns false.
        /// </summary>
        public override bool IsParentAccess(string Lead)
        {
            return (Lead == "Application_Ref.") || (Lead == "UpperRef.") || (Lead == "Role.") || (Lead == "UserGroupAdminRole.") || (Lead == "UsersInRole.") || (Lead == "UsersRoleHistory.");
        }
        /// <summary>
        /// Lazily creates the nested filter for a lead, with MemberOpts true and OutterExpr
        /// pointing back to this node, then caches it. Repeated calls with the same lead return the
        /// same instance, together with any conditions already built on it. An unrecognised lead,
        /// including one missing its trailing dot, returns null. UpperRef. and Role. both produce a
        /// RoleFilter, but each is cached in its own field.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch (Lead)
            {
                case "Application_Ref.":
                    if (_Application_Ref == null)
                    {
                        // OutterExpr is set only on first creation; later calls return the cached
                        // filter untouched.
                        _Application_Ref = new Application_Filter(true);
                        _Application_Ref.OutterExpr = this;
                    }
                    return _Application_Ref;
                case "UpperRef.":
                    if (_UpperRef == null)
                    {
                        _UpperRef = new RoleFilter(true);
                        _UpperRef.OutterExpr = this;
                    }
                    return _UpperRef;
                case "Role.":
                    if (_Role == null)
                    {
                        _Role = new RoleFilter(true);
                        _Role.OutterExpr = this;
                    }
                    return _Role;
                case "UserGroupAdminRole.":
                    if (_UserGroupAdminRole == null)
                    {
                        _UserGroupAdminRole = new UserGroupAdminRoleFilter(true);
                        _UserGroupAdminRole.OutterExpr = this;
                    }
                    return _UserGroupAdminRole;
                case "UsersInRole.":
                    if (_UsersInRole == null)
                    {
                        _UsersInRole = new UsersInRoleFilter(true);
                        _UsersInRole.OutterExpr = this;
                    }
                    return _UsersInRole;
                case "UsersRoleHistory.":
                    if (_UsersRoleHistory == null)
                    {
                        _UsersRoleHistory = new UsersRoleHistoryFilter(true);
                        _UsersRoleHistory.OutterExpr = this;
                    }
                    return _UsersRoleHistory;
            }
            return null;
        }
        /// <summary>
        /// Builds a LINQ expression for the member path held by the first non-null nested filter.
        /// The order is Application_Ref, UpperRef, Role, UserGroupAdminRole, UsersInRole,
        /// UsersRoleHistory, and later fields are ignored once an earlier one is set. d is the
        /// expression for the current Role; when p is non-null it is advanced to the same member so
        /// the nested filter sees the matching path. strexpr gets a readable text form only when
        /// translatestr is true, otherwise an empty string.
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            string memberexpr;
            if (_Application_Ref != null)
            {
                // Single reference: the nested filter's Output is applied directly to
                // d.Application_Ref, and its result is returned unchanged.
                if (p != null)
                    p = Expression.PropertyOrField(p, "Application_Ref");
                Expression memberaccess1 = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out memberexpr);
                // The readable form wraps the nested text in StringResources.MemberAccessFmt
                // together with the translated member name.
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), memberexpr) : "";
                return memberaccess1;
            }
            else if (_UpperRef != null)
            {
                if (p != null)
                    p = Expression.PropertyOrField(p, "UpperRef");
                // The NotEqual test joined by AndAlso short-circuits, so for a role with no parent
                // the nested condition is never evaluated and the whole test is false. For
                // example, a top-level role with UpperRef null fails any UpperRef. condition
                // instead of throwing NullReferenceException when the expression runs in memory.
                Expression memberaccess1 = Expression.NotEqual(Expression.PropertyOrField(d, "UpperRef"), Expression.Constant(null));
                Expression memberaccess2 = _UpperRef.Output(Expression.PropertyOrField(d, "UpperRef"), p, translatestr, out memberexpr);
                Expression memberaccess = Expression.AndAlso(memberaccess1, memberaccess2);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef", null), memberexpr) : "";
                return memberaccess;
            }
            else if (_Role != null)
            {
                // Collections use the ...Enum property. The nested filter is built against a fresh
                // parameter x and wrapped in the lambda x => condition, which becomes the
                // predicate of Any. The test is therefore true when at least one element matches
                // and false for an empty collection.
                if (p != null)
                    p = Expression.PropertyOrField(p, "RoleEnum");
                MemberExpression enumexpr = Expression.PropertyOrField(d, "RoleEnum");
                // Type.Name of the generic IQueryable<T> is "IQueryable`1", so this matches the
                // non-generic IQueryable that IQueryable<T> inherits. The check picks
                // Queryable.Any for query providers and Enumerable.Any for in-memory collections.
                // It inspects d's property type even when p supplies the collection that is
                // actually used.
                bool queryable = (from t in enumexpr.Type.GetInterfaces() where t.Name == "IQueryable" select t).Any();
                var x = Expression.Parameter(typeof(Role), "x");
                // Output gets a null p because the lambda parameter x has no outer path of its
                // own.
                Expression filterstmt = _Role.Output(x, null, translatestr, out memberexpr);
                Expression<Func<Role, bool>> expr = Expression.Lambda<Func<Role, bool>>(filterstmt, new ParameterExpression[] { x });
                // When p was supplied, the Any call runs over p's collection rather than d's.
                Expression t_enumexpr = p == null ? enumexpr : p;
                System.Reflection.MethodInfo mi;
                if (!queryable)
                {
                    // Selects Enumerable.Any<T>(IEnumerable<T>, Func<T,bool>); the two-parameter
                    // test excludes the parameterless Any overload. Single throws if the query
                    // matches zero or several methods.
                    mi = (from m in typeof(Enumerable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)) select m).Single().MakeGenericMethod(new Type[] { typeof(Role) });
                }
                else
                {
                    // Queryable.Any has one generic parameter, so only the element type is
                    // passed to MakeGenericMethod.
                    mi = (from m in typeof(Queryable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)) select m).Single().MakeGenericMethod(new Type[] { typeof(Role) });
                }
                // The instance is null because Any is static. For Queryable.Any, Expression.Call
                // quotes the lambda argument because the parameter is an Expression<Func<T,bool>>.
                // For Enumerable.Any, the lambda's delegate type already matches Func<T,bool>.
                MethodCallExpression memberaccess = Expression.Call(null, mi, new Expression[] { t_enumexpr, expr });
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Role", null), memberexpr) : "";
                return memberaccess;
            }
            else if (_UserGroupAdminRole != null)
            {
                // Same pattern as the Role case, over UserGroupAdminRoleEnum with element type
                // UserGroupAdminRole.
                if (p != null)
                    p = Expression.PropertyOrField(p, "UserGroupAdminRoleEnum");
                MemberExpression enumexpr = Expression.PropertyOrField(d, "UserGroupAdminRoleEnum");
                // Same IQueryable name test as above, applied to d's UserGroupAdminRoleEnum type.
                bool queryable = (from t in enumexpr.Type.GetInterfaces() where t.Name == "IQueryable" select t).Any();
                var x = Expression.Parameter(typeof(UserGroupAdminRole), "x");
                Expression filterstmt = _UserGroupAdminRole.Output(x, null, translatestr, out memberexpr);
                Expression<Func<UserGroupAdminRole, bool>> expr = Expression.Lambda<Func<UserGroupAdminRole, bool>>(filterstmt, new ParameterExpression[] { x });
                Expression t_enumexpr = p == null ? enumexpr : p;
                System.Reflection.MethodInfo mi;
                if (!queryable)
                {
                    mi = (from m in typeof(Enumerable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UserGroupAdminRole) });
                }
                else
                {
                    mi = (from m in typeof(Queryable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UserGroupAdminRole) });
                }
                MethodCallExpression memberaccess = Expression.Call(null, mi, new Expression[] { t_enumexpr, expr });
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupAdminRole", null), memberexpr) : "";
                return memberaccess;
            }
            else if (_UsersInRole != null)
            {
                // Same pattern over UsersInRoleEnum with element type UsersInRole.
                if (p != null)
                    p = Expression.PropertyOrField(p, "UsersInRoleEnum");
                MemberExpression enumexpr = Expression.PropertyOrField(d, "UsersInRoleEnum");
                bool queryable = (from t in enumexpr.Type.GetInterfaces() where t.Name == "IQueryable" select t).Any();
                var x = Expression.Parameter(typeof(UsersInRole), "x");
                Expression filterstmt = _UsersInRole.Output(x, null, translatestr, out memberexpr);
                Expression<Func<UsersInRole, bool>> expr = Expression.Lambda<Func<UsersInRole, bool>>(filterstmt, new ParameterExpression[] { x });
                Expression t_enumexpr = p == null ? enumexpr : p;
                System.Reflection.MethodInfo mi;
                if (!queryable)
                {
                    mi = (from m in typeof(Enumerable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }
                else
                {
                    mi = (from m in typeof(Queryable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UsersInRole) });
                }
                MethodCallExpression memberaccess = Expression.Call(null, mi, new Expression[] { t_enumexpr, expr });
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole", null), memberexpr) : "";
                return memberaccess;
            }
            else if (_UsersRoleHistory != null)
            {
                // Same pattern over UsersRoleHistoryEnum with element type UsersRoleHistory.
                if (p != null)
                    p = Expression.PropertyOrField(p, "UsersRoleHistoryEnum");
                MemberExpression enumexpr = Expression.PropertyOrField(d, "UsersRoleHistoryEnum");
                bool queryable = (from t in enumexpr.Type.GetInterfaces() where t.Name == "IQueryable" select t).Any();
                var x = Expression.Parameter(typeof(UsersRoleHistory), "x");
                Expression filterstmt = _UsersRoleHistory.Output(x, null, translatestr, out memberexpr);
                Expression<Func<UsersRoleHistory, bool>> expr = Expression.Lambda<Func<UsersRoleHistory, bool>>(filterstmt, new ParameterExpression[] { x });
                Expression t_enumexpr = p == null ? enumexpr : p;
                System.Reflection.MethodInfo mi;
                if (!queryable)
                {
                    mi = (from m in typeof(Enumerable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }
                else
                {
                    mi = (from m in typeof(Queryable).GetMethods() where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && (m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)) select m).Single().MakeGenericMethod(new Type[] { typeof(UsersRoleHistory) });
                }
                MethodCallExpression memberaccess = Expression.Call(null, mi, new Expression[] { t_enumexpr, expr });
                // The resource key is the singular member name, matching the lead rather than the
                // ...Enum property used in the expression.
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory", null), memberexpr) : "";
                return memberaccess;
            }
            // No navigation was selected, so the base class translates this node's own predicates.
            return base.ChainTrans(d, p, translatestr, out strexpr);
        }
        /// <summary>
        /// SQL counterpart of ChainTrans, using the same field order. It records a join from Roles
        /// to the target table in joins, makes that join current while the nested filter writes its
        /// SQL, then restores the previous current join. When entity is a Role it serves as an
        /// example instance: single references are loaded onto it and passed down, while collection
        /// members are cleared and the nested call gets null. With no nested filter set, the base
        /// class handles the node.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            if (_Application_Ref != null)
            {
                // Single-reference branches set UniqueRequired to false and collection branches
                // set it to true. It lives on the shared tree, so nested or later calls can
                // overwrite it.
                joins.UniqueRequired = false;
                // Requires cntx.CurrentDBContext to be a MembershipPlusRepoBase; otherwise the
                // as-cast yields null and this call throws NullReferenceException. Every branch
                // creates a role repository and stores it as the join's SetRef.
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    // The reference is loaded only when missing, so an Application_Ref already on
                    // the entity is reused and passed to the nested ToSql.
                    if (o.Application_Ref == null)
                        o.Application_Ref = trepo.LoadUpperApplication_Ref(cntx, o);
                }
                SetRefInfo f;
                // With no current join, the lookup is among the tree's roots; otherwise it is
                // among the current join's children. The same member reached through different
                // paths therefore gets separate join nodes. An existing node with the same
                // MemberRef is reused, so two conditions under Application_Ref. share one join.
                // SingleOrDefault throws only if the list already holds two nodes with that
                // MemberRef.
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        // Join condition: Applications.ID equals Roles.ApplicationID, with both
                        // schema names passed through rspecs.mapSchema.
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "Applications";
                        f.JointKeys_ = new string[] { "ID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ApplicationID" };
                        f.MemberRef = "_Application_Ref_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    // Under an existing join, the lookup and creation work on that join's
                    // ChildRefs instead of the roots.
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "Applications";
                        f.JointKeys_ = new string[] { "ID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ApplicationID" };
                        f.MemberRef = "_Application_Ref_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        // Child nodes record their parent; root nodes leave ParentRef unset.
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                // CurrentRef is switched to this join for the nested call, so deeper joins attach
                // beneath it. It is restored afterwards so that conditions translated next attach
                // at the original level.
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                // Column references written by the nested filter are prefixed with this join's
                // path: GetRefPath("_") plus a trailing dot.
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                // The nested filter gets the loaded Application_Ref, or null when entity is not a
                // Role.
                _Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, o == null ? null : o.Application_Ref, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), memberexpr) : "";
                joins.CurrentRef = previousRef;
            }
            else if (_UpperRef != null)
            {
                joins.UniqueRequired = false;
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    // The parent is loaded only when the role has a ParentID and UpperRef is not
                    // yet set. A role whose ParentID is null keeps UpperRef null, and the nested
                    // ToSql then gets null.
                    if (o.ParentID.HasValue && o.UpperRef == null)
                        o.UpperRef = trepo.LoadUpperUpperRef(cntx, o);
                }
                SetRefInfo f;
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Self-join: the parent row's ID matches this row's ParentID.
                        f.JointSetName_ = "Roles";
                        f.JointKeys_ = new string[] { "ID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ParentID" };
                        f.MemberRef = "_UpperRef_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    // Same child lookup as in the Application_Ref branch, keyed by "_UpperRef_".
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "Roles";
                        f.JointKeys_ = new string[] { "ID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ParentID" };
                        f.MemberRef = "_UpperRef_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                // Same save, switch and restore of CurrentRef as above, so the parent's conditions
                // attach under the self-join.
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                _UpperRef.ToSql(cntx, rspecs, sqlexpr, joins, o == null ? null : o.UpperRef, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef", null), memberexpr) : "";
                joins.CurrentRef = previousRef;
            }
            else if (_Role != null)
            {
                // Collection join. The entity's Roles collection is cleared and the nested ToSql
                // gets null, so no example instance is passed down for the child rows.
                joins.UniqueRequired = true;
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    o.Roles = null;
                }
                SetRefInfo f;
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_Role_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        // Reverse self-join: child rows whose ParentID equals this row's ID, the
                        // opposite key direction from the UpperRef branch.
                        f.JointSetName_ = "Roles";
                        f.JointKeys_ = new string[] { "ParentID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_Role_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Role_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "Roles";
                        f.JointKeys_ = new string[] { "ParentID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_Role_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                // The entity argument is null because a collection has no single element to pass
                // down.
                _Role.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Role", null), memberexpr) : "";
                joins.CurrentRef = previousRef;
            }
            else if (_UserGroupAdminRole != null)
            {
                // Same collection pattern as the Role branch: joins UserGroupAdminRoles.RoleID to
                // Roles.ID and clears UserGroupAdminRoles on the entity.
                joins.UniqueRequired = true;
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    o.UserGroupAdminRoles = null;
                }
                SetRefInfo f;
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupAdminRole_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UserGroupAdminRoles";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UserGroupAdminRole_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupAdminRole_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UserGroupAdminRoles";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UserGroupAdminRole_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                _UserGroupAdminRole.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupAdminRole", null), memberexpr) : "";
                joins.CurrentRef = previousRef;
            }
            else if (_UsersInRole != null)
            {
                // Same collection pattern: joins UsersInRoles.RoleID to Roles.ID and clears
                // UsersInRoles on the entity.
                joins.UniqueRequired = true;
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    o.UsersInRoles = null;
                }
                SetRefInfo f;
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_UsersInRole_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UsersInRoles";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UsersInRole_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersInRole_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UsersInRoles";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UsersInRole_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                _UsersInRole.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersInRole", null), memberexpr) : "";
                joins.CurrentRef = previousRef;
            }
            else if (_UsersRoleHistory != null)
            {
                // Same collection pattern: joins UsersRoleHistories.RoleID to Roles.ID and clears
                // UsersRoleHistorys on the entity.
                joins.UniqueRequired = true;
                RoleRepoBase trepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateRoleRepo();
                Role o = entity as Role;
                if (o != null)
                {
                    o.UsersRoleHistorys = null;
                }
                SetRefInfo f;
                if (joins.CurrentRef == null)
                {
                    f = joins.RefRoots.Where(d => d.MemberRef == "_UsersRoleHistory_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UsersRoleHistories";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UsersRoleHistory_";
                        joins.RefRoots.Add(f);
                    }
                }
                else
                {
                    f = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UsersRoleHistory_").SingleOrDefault();
                    if (f == null)
                    {
                        f = new SetRefInfo();
                        f.JointSetPath_ = rspecs.mapSchema("dbo");
                        f.JointSetName_ = "UsersRoleHistories";
                        f.JointKeys_ = new string[] { "RoleID" };
                        f.CurrSetPath_ = rspecs.mapSchema("dbo");
                        f.CurrSetName_ = "Roles";
                        f.CurrKeys_ = new string[] { "ID" };
                        f.MemberRef = "_UsersRoleHistory_";
                        joins.CurrentRef.ChildRefs.Add(f);
                        f.ParentRef = joins.CurrentRef;
                    }
                }
                SetRefInfo previousRef = joins.CurrentRef;
                joins.CurrentRef = f;
                f.SetRef = trepo;
                sqlexpr.CurrentPath = f.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                string memberexpr;
                _UsersRoleHistory.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out memberexpr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UsersRoleHistory", null), memberexpr) : "";
                // Restoring CurrentRef keeps the tree level unchanged for the caller, just as in
                // the other branches.
                joins.CurrentRef = previousRef;
            }
            else
                base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
	}
}
