/*
 * Builds the filter node for UserAppMember entities, listing one predicate per filterable column
 * and three entries for moving into the related application, user and member-callback filters.
 * GetFilter creates each of those nested filters on first request, caches it, and sets this node
 * as its outer expression. ChainTrans turns the first nested filter that is set into a LINQ
 * expression, checking application, then user, then callbacks, and wraps the callback filter in an
 * Any call. SqlChainTrans follows the same order to build SQL: it finds or adds a join node in the
 * SetRefTree and makes it current while the nested filter writes its SQL. It then restores the
 * previous current node. When no nested filter is set, both methods hand off to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Filter node over the dbo.UserAppMembers table whose entity type is UserAppMember; every
    /// predicate built in the constructor gets this instance as its Parent_.
    /// </summary>
    public class UserAppMemberFilter : FilterExpr
    {
        /// <summary>
        /// Full option list built by the constructor; Options returns it unless the unary-operator
        /// condition there selects _alterOptions.
        /// </summary>
        List<PredicateMap> _options;
        /// <summary>
        /// Passes false, so instances made by CreateNew also offer the sub-expression and Not
        /// entries.
        /// </summary>
        public UserAppMemberFilter() : this(false) { }
        /// <summary>
        /// The three nested filters stay null until GetFilter creates them. ChainTrans and
        /// SqlChainTrans take the branch of the first non-null one, in declaration order.
        /// </summary>
        Application_Filter __Application_Ref = null;
        UserFilter __UserRef = null;
        MemberCallbackFilter __MemberCallback = null;
        /// <summary>
        /// Set to typeof(UserAppMember) by the constructor.
        /// </summary>
        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts true leaves out the "(" and "!" entries, leaves _alterOptions empty and sets
        /// MemberAccess; GetFilter in this class builds its nested filters with true.
        /// </summary>
        public UserAppMemberFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(UserAppMember);
            PredicateMap pdm;
            // Each StringPredicate takes schema, table, entity type, value type, property name and
            // column name, then two flags. The two GUID key columns are matched as strings, with
            // xType_ "GUID" and dbType_ "UniqueIdentifier NOT NULL".
            StringPredicate spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "ApplicationID", "ApplicationID", false, false);
            spd.xType_ = "GUID"; spd.dbType_ = "UniqueIdentifier NOT NULL"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "ApplicationID", "ApplicationID", spd); _options.Add(pdm);
            spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "UserID", "UserID", false, false);
            spd.xType_ = "GUID"; spd.dbType_ = "UniqueIdentifier NOT NULL"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "UserID", "UserID", spd); _options.Add(pdm);
            spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "Email", "Email", false, false);
            spd.xType_ = "String"; spd.dbType_ = "NVarChar"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "Email", "Email", spd); _options.Add(pdm);
            // Boolean columns use Nullable<bool> as the value type and pass true for both flags,
            // unlike the key columns above.
            BoolPredicate bpd = new BoolPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(Nullable<bool>), "AcceptChatInvitation", "AcceptChatInvitation", true, true);
            bpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "AcceptChatInvitation", "AcceptChatInvitation", bpd); _options.Add(pdm);
            spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "AcceptLanguages", "AcceptLanguages", true, false);
            spd.xType_ = "String"; spd.dbType_ = "VarChar"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "AcceptLanguages", "AcceptLanguages", spd); _options.Add(pdm);
            spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "Comment", "Comment", true, false);
            spd.xType_ = "String"; spd.dbType_ = "NVarChar"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "Comment", "Comment", spd); _options.Add(pdm);
            // Date columns are Nullable<DateTime> predicates created with DateTimeKind.Utc.
            DateTimePredicate dtpd = new DateTimePredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(Nullable<DateTime>), "IconLastModified", "IconLastModified", true, true, DateTimeKind.Utc);
            dtpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "IconLastModified", "IconLastModified", dtpd); _options.Add(pdm);
            spd = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "IconMime", "IconMime", true, false);
            spd.xType_ = "String"; spd.dbType_ = "VarChar"; spd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "IconMime", "IconMime", spd); _options.Add(pdm);
            dtpd = new DateTimePredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(Nullable<DateTime>), "LastActivityDate", "LastActivityDate", true, true, DateTimeKind.Utc);
            dtpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "LastActivityDate", "LastActivityDate", dtpd); _options.Add(pdm);
            dtpd = new DateTimePredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(Nullable<DateTime>), "LastStatusChange", "LastStatusChange", true, true, DateTimeKind.Utc);
            dtpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "LastStatusChange", "LastStatusChange", dtpd); _options.Add(pdm);
            // MemberStatus is offered as a choice among four fixed strings; the last constructor
            // argument is true.
            DiscreteValuePredicate<String> dvpd = new DiscreteValuePredicate<String>("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "MemberStatus", "MemberStatus",
                    true, false, new String[] { "OK", "Cancelled", "LockedOut", "Expired" }, true);
            // The discrete predicate also carries a plain StringPredicate on the same column as
            // its ValueFilter; Parent_ is set on the discrete predicate, not on this inner one.
            dvpd.ValueFilter = new StringPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(String), "MemberStatus", "MemberStatus", true, false);
            (dvpd.ValueFilter as StringPredicate).xType_ = "String"; (dvpd.ValueFilter as StringPredicate).dbType_ = "VarChar"; dvpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "MemberStatus", "MemberStatus", dvpd); _options.Add(pdm);
            bpd = new BoolPredicate("dbo", "UserAppMembers", typeof(UserAppMember), typeof(Nullable<bool>), "SearchListing", "SearchListing", true, true);
            bpd.Parent_ = this;
            pdm = new PredicateMap("dbo", "UserAppMembers", "SearchListing", "SearchListing", bpd); _options.Add(pdm);
            // Navigation entries carry a null predicate; their lead strings, ending in a dot, are
            // the exact values IsParentAccess and GetFilter match on.
            pdm = new PredicateMap("dbo", "UserAppMembers", "Application_RefDot", "Application_Ref.", null); _options.Add(pdm);
            pdm = new PredicateMap("dbo", "UserAppMembers", "UserRefDot", "UserRef.", null); _options.Add(pdm);
            pdm = new PredicateMap("dbo", "UserAppMembers", "MemberCallbackDot", "MemberCallback.", null); _options.Add(pdm);
            if (!MemberOpts)
            {
                // Sub-expression entry with an empty member name and "(" as its lead; only added
                // for a top-level filter.
                pdm = new PredicateMap("dbo", "UserAppMembers", "", "(", null); pdm.Description = "Sub-expression"; _options.Add(pdm);
            }
            if (!MemberOpts)
            {
                // Negation entry with "!" as its lead, also skipped when MemberOpts is true.
                pdm = new PredicateMap("dbo", "UserAppMembers", "", "!", null); pdm.Description = "Not"; _options.Add(pdm);
            }

            // Reduced list used by Options after a unary operator: only "(" for a top-level
            // filter, empty when MemberOpts is true.
            _alterOptions = new List<PredicateMap>();
            if (!MemberOpts)
            {
                pdm = new PredicateMap("dbo", "UserAppMembers", "", "(", null); pdm.Description = "Sub-expression"; _alterOptions.Add(pdm);
            }
            // Set last, after both option lists are filled.
            MemberAccess = MemberOpts;
        }

        protected Application_Filter _Application_Ref
        {
            get { return __Application_Ref; }
            set { __Application_Ref = value; }
        }

        protected UserFilter _UserRef
        {
            get { return __UserRef; }
            set { __UserRef = value; }
        }

        protected MemberCallbackFilter _MemberCallback
        {
            get { return __MemberCallback; }
            set { __MemberCallback = value; }
        }

        /// <summary>
        /// The new node copies only EOF; nested filters and operators are not carried over.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new UserAppMemberFilter() { EOF = this.EOF };
        }

        /// <summary>
        /// Same as CreateNew above, but also sets IsHost from the argument.
        /// </summary>
        public override FilterExpr CreateNew(Boolean host)
        {
            return new UserAppMemberFilter() { IsHost = host, EOF = this.EOF };
        }

        public override List<PredicateMap> Options
        {
            get
            {
                // When childUop is non-null, or Uop is non-null and IsGroup is false, only the
                // reduced list is offered. For example, with Uop set on a non-group node, "(" is
                // the only choice.
                if (childUop != null || (Uop != null && !IsGroup)) return _alterOptions;
                return _options;
            }
        }

        public override Boolean IsParentAccess(string Lead)
        {
            // True for exactly the three navigation leads registered in the constructor; any other
            // lead, including a column name, gives false.
            return (Lead == "Application_Ref." || Lead == "UserRef." || Lead == "MemberCallback.");
        }

        /// <summary>
        /// Returns the nested filter for a navigation lead, creating it on first use, so repeated
        /// calls with the same lead return the same cached instance. Unknown leads return null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch (Lead)
            {
                case "Application_Ref.":
                    {
                        if (_Application_Ref == null)
                        {
                            _Application_Ref = new Application_Filter(true);
                            // The back link lets the nested filter reach this node as its outer
                            // expression.
                            _Application_Ref.OutterExpr = this;
                        }
                        return _Application_Ref;
                    }
                case "UserRef.":
                    {
                        if (_UserRef == null)
                        {
                            _UserRef = new UserFilter(true);
                            _UserRef.OutterExpr = this;
                        }
                        return _UserRef;
                    }
                case "MemberCallback.":
                    {
                        if (_MemberCallback == null)
                        {
                            _MemberCallback = new MemberCallbackFilter(true);
                            _MemberCallback.OutterExpr = this;
                        }
                        return _MemberCallback;
                    }
            }
            return null;
        }

        /// <summary>
        /// Builds the LINQ expression for a member-access step. d is the expression for the current
        /// entity, and p, when non-null, is another expression moved along the same member path.
        /// Only the first nested filter that is set is translated; the rest are ignored.
        /// </summary>
        public override System.Linq.Expressions.Expression ChainTrans(System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, Boolean translatestr, out String strexpr)
        {
            String expr;
            Expression e;
            if (_Application_Ref != null)
            {
                // p is stepped into Application_Ref only when supplied, so a null p stays null for
                // the nested Output call.
                if (p != null) p = Expression.PropertyOrField(p, "Application_Ref");
                e = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out expr);
                // With translatestr false, strexpr is the empty string; otherwise the nested text
                // is wrapped with the translated member name.
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), expr) : "";
                return e;
            }

            if (_UserRef != null)
            {
                if (p != null) p = Expression.PropertyOrField(p, "UserRef");
                e = _UserRef.Output(Expression.PropertyOrField(d, "UserRef"), p, translatestr, out expr);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), expr) : "";
                return e;
            }

            if (_MemberCallback != null)
            {
                // The collection is read through the MemberCallbackEnum member, so the nested
                // filter is applied per element instead of to the member expression itself.
                if (p != null) p = Expression.PropertyOrField(p, "MemberCallbackEnum");
                MemberExpression mex = Expression.PropertyOrField(d, "MemberCallbackEnum");
                // Matches on the simple interface name only. IQueryable<T> also implements the
                // non-generic IQueryable, so a queryable collection takes the Queryable branch and
                // an ordinary enumerable takes the Enumerable branch.
                Boolean localquery = mex.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
                // The nested filter is compiled against a fresh parameter x of type MemberCallback
                // with a null p, giving a predicate x => condition for Any.
                ParameterExpression p__ = Expression.Parameter(typeof(MemberCallback), "x");
                Expression e__ = _MemberCallback.Output(p__, null, translatestr, out expr);
                LambdaExpression clambda = Expression.Lambda<Func<MemberCallback, bool>>(e__, p__);
                // When p was supplied, Any is applied to p's MemberCallbackEnum; otherwise it is
                // applied to d's.
                Expression origin = p == null ? (Expression)mex : p;
                MethodInfo mi;
                if (!localquery)
                {
                    // Picks the two-argument generic Any taking IEnumerable<T> and Func<T,bool>,
                    // then closes it over MemberCallback; Single throws if the filter does not
                    // match exactly one overload.
                    MethodInfo[] mis = typeof(Enumerable).GetMethods();
                    mi = mis.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType
                            && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                            && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))
                            .Single().MakeGenericMethod(typeof(MemberCallback));
                }
                else
                {
                    // Queryable.Any takes the predicate as Expression<Func<...>>, so the parameter
                    // test differs from the Enumerable branch; the filter matches exactly one
                    // overload, and Single throws if none or several match.
                    MethodInfo[] mis = typeof(Queryable).GetMethods();
                    mi = mis.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod && m.GetParameters()[0].ParameterType.IsGenericType
                            && m.GetParameters()[1].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
                            && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))
                            .Single().MakeGenericMethod(typeof(MemberCallback));
                }
                // Static call, so the instance argument is null; the result is true when at least
                // one callback satisfies the nested filter.
                e = Expression.Call(null, mi, origin, clambda);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberCallback", null), expr) : "";
                return e;
            }
            // No nested filter is set, so the base class translates this node.
            return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// SQL counterpart of ChainTrans. It records the join needed to reach the referenced table
        /// in joins and points sqlexpr at that join's path, then lets the nested filter emit SQL.
        /// It always returns with joins.CurrentRef restored.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, Object entity, Boolean translatestr, out String expr)
        {
            if (_Application_Ref != null)
            {
                // The single-valued references set UniqueRequired to false, while the callback
                // collection branch sets it to true.
                joins.UniqueRequired = false;
                UserAppMemberRepoBase cRepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAppMemberRepo();
                UserAppMember me = entity as UserAppMember;
                // When an entity is supplied, a reference not yet loaded is fetched through the
                // repository and then passed to the nested ToSql.
                if (me != null)
                    if (me.Application_Ref == null)
                        me.Application_Ref = cRepo.LoadUpperApplication_Ref(cntx, me);
                SetRefInfo ui;
                // With no current join node the lookup runs on the roots, otherwise on the current
                // node's children. An existing node with the same MemberRef is reused, so repeated
                // access to the same reference shares one join; SingleOrDefault throws if two
                // match.
                if (joins.CurrentRef == null)
                {
                    ui = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault(); // Try get roots member
                    if (ui == null)
                    {
                        // Joins Applications.ID to UserAppMembers.ApplicationID, with schema names
                        // passed through rspecs.mapSchema.
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new String[] { 
                                "ID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "ApplicationID" 
                            },
                            MemberRef = "_Application_Ref_"
                        };
                        joins.RefRoots.Add(ui);
                    }
                }
                else
                {
                    ui = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault(); // Try get descendant member
                    if (ui == null)
                    {
                        // Same join as the root case, but linked to its parent so GetRefPath can
                        // build the full path.
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new String[] { 
                                "ID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "ApplicationID" 
                            },
                            MemberRef = "_Application_Ref_",
                            ParentRef = joins.CurrentRef
                        };
                        joins.CurrentRef.ChildRefs.Add(ui);
                    }
                }
                // Saves the current node so it can be restored after the nested translation moves
                // it.
                SetRefInfo swap = joins.CurrentRef;
                joins.CurrentRef = ui;
                // The repository is attached to the join node.
                ui.SetRef = cRepo;
                // Continue with recursive inner translations: append to the current SQL prefix string ...
                sqlexpr.CurrentPath = ui.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                _Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, me != null ? me.Application_Ref : null, translatestr, out expr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), expr) : "";
                // Restoring CurrentRef means a sibling reference translated later starts from the
                // same level rather than inside this join.
                joins.CurrentRef = swap;
                return; // Accessor sub-statement complete!
            }

            if (_UserRef != null)
            {
                // User reference branch: same steps as the application branch, joining Users.ID to
                // UserAppMembers.UserID.
                joins.UniqueRequired = false;
                UserAppMemberRepoBase cRepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAppMemberRepo();
                UserAppMember me = entity as UserAppMember;
                // Loads UserRef only when an entity is given and its reference is still null.
                if (me != null)
                    if (me.UserRef == null)
                        me.UserRef = cRepo.LoadUpperUserRef(cntx, me);
                SetRefInfo ui;
                if (joins.CurrentRef == null)
                {
                    // Reuses an existing root join for UserRef when present.
                    ui = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault(); // Try get roots member
                    if (ui == null)
                    {
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { 
                                "ID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "UserID" 
                            },
                            MemberRef = "_UserRef_"
                        };
                        joins.RefRoots.Add(ui);
                    }
                }
                else
                {
                    // Reuses an existing child join under the current node when present.
                    ui = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault(); // Try get descendant member
                    if (ui == null)
                    {
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { 
                                "ID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "UserID" 
                            },
                            MemberRef = "_UserRef_",
                            ParentRef = joins.CurrentRef
                        };
                        joins.CurrentRef.ChildRefs.Add(ui);
                    }
                }
                SetRefInfo swap = joins.CurrentRef;
                joins.CurrentRef = ui;
                ui.SetRef = cRepo;
                // Continue with recursive inner translations: append to the current SQL prefix string ...
                sqlexpr.CurrentPath = ui.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                // The loaded UserRef, or null without an entity, becomes the entity for the nested
                // filter.
                _UserRef.ToSql(cntx, rspecs, sqlexpr, joins, me != null ? me.UserRef : null, translatestr, out expr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), expr) : "";
                joins.CurrentRef = swap;
                return; // Accessor sub-statement complete!
            }

            // Callback collection branch: joins on the two-column key and marks the joins as
            // needing uniqueness.
            if (_MemberCallback != null)
            {
                joins.UniqueRequired = true;
                UserAppMemberRepoBase cRepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAppMemberRepo();
                UserAppMember me = entity as UserAppMember;
                // The entity's MemberCallbacks is set to null, and the nested ToSql below receives
                // null instead of an entity.
                if (me != null) me.MemberCallbacks = null;
                SetRefInfo ui;
                if (joins.CurrentRef == null)
                {
                    ui = joins.RefRoots.Where(d => d.MemberRef == "_MemberCallback_").SingleOrDefault(); // Try get roots member
                    if (ui == null)
                    {
                        // Joins MemberCallbacks to UserAppMembers on both ApplicationID and
                        // UserID, matched by position in the two key arrays.
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "MemberCallbacks",
                            JointKeys_ = new String[] { 
                                "ApplicationID", "UserID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "ApplicationID", "UserID" 
                            },
                            MemberRef = "_MemberCallback_"
                        };
                        joins.RefRoots.Add(ui);
                    }
                }
                else
                {
                    // Reuses an existing child join for MemberCallback under the current node when
                    // present.
                    ui = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberCallback_").SingleOrDefault(); // Try get descendant member
                    if (ui == null)
                    {
                        ui = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "MemberCallbacks",
                            JointKeys_ = new String[] { 
                                "ApplicationID", "UserID" 
                            },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAppMembers",
                            CurrKeys_ = new String[] { 
                                "ApplicationID", "UserID" 
                            },
                            MemberRef = "_MemberCallback_",
                            ParentRef = joins.CurrentRef
                        };
                        joins.CurrentRef.ChildRefs.Add(ui);
                    }
                }
                SetRefInfo swap = joins.CurrentRef;
                joins.CurrentRef = ui;
                ui.SetRef = cRepo;
                // Continue with recursive inner translations: append to the current SQL prefix string ...
                sqlexpr.CurrentPath = ui.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                // Unlike the reference branches, the nested filter receives no entity.
                _MemberCallback.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberCallback", null), expr) : "";
                // Restores the saved node before returning, as in the other branches.
                joins.CurrentRef = swap;
                return; // Accessor sub-statement complete!
            }
            // No nested filter is set, so the base class writes the SQL for this node.
            base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
    }
}
