/*
 * Builds a filter node for UserGroupType entities. The constructor registers predicate options for
 * ID, KindName and KindLabel, a "UserGroup." navigation lead and, unless the node is a member
 * filter, sub-expression and negation entries. When the parser follows "UserGroup.", GetFilter
 * creates a nested UserGroupFilter once and links it back to this node. After that, ChainTrans
 * turns the nested filter into a LINQ Any call over UserGroupEnum, and SqlChainTrans adds a join
 * from UserGroupTypes.ID to UserGroups.GroupTypeID and has the nested filter write its SQL under
 * that join. Without a nested filter, both methods defer to the base class.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Security.Cryptography;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public class UserGroupTypeFilter : FilterExpr {
        /// <summary>
        /// Full option list offered while no unary operator restricts this node; the Options getter
        /// decides between it and _alterOptions.
        /// </summary>
        private List<PredicateMap> _options;

        public UserGroupTypeFilter() : this(false) {}
		
        private UserGroupFilter __UserGroup = null;

		protected System.Type EntityType = null;

        /// <summary>
        /// MemberOpts is true when this filter is reached through another entity's member lead, so
        /// the "(" and "!" entries are left out and MemberAccess is set.
        /// </summary>
        public UserGroupTypeFilter(bool MemberOpts) {
		    _options = new List<PredicateMap>();
			EntityType = typeof(UserGroupType);
			PredicateMap Op;
			Op = new PredicateMap("dbo", "UserGroupTypes", "ID", "ID", new NumericPredicate("dbo", "UserGroupTypes", typeof(UserGroupType), typeof(int), "ID", "ID", false, false, new ValueParser((string v) => {
				return int.Parse(v);
			}) 
			) {Parent_ = this});
			_options.Add(Op);
			// KindName accepts only the listed names, with a string predicate attached as its
			// value filter.
			Op = new PredicateMap("dbo", "UserGroupTypes", "KindName", "KindName", new DiscreteValuePredicate<string>("dbo", "UserGroupTypes", typeof(UserGroupType), typeof(string), "KindName", "KindName", false, false,new string[]{"Directory","Department","Project","Topical","Interest","Social","Messaging","Membership","Announcement","MailList","EventSubscribe"}, true){ValueFilter = new StringPredicate("dbo", "UserGroupTypes", typeof(UserGroupType), typeof(string), "KindName", "KindName", false, false){xType_ = "String", dbType_ = "NVarChar"}, Parent_ = this});
			_options.Add(Op);
			Op = new PredicateMap("dbo", "UserGroupTypes", "KindLabel", "KindLabel", new StringPredicate("dbo", "UserGroupTypes", typeof(UserGroupType), typeof(string), "KindLabel", "KindLabel", true, false){xType_ = "String", dbType_ = "NVarChar", Parent_ = this});
			_options.Add(Op);
			// This entry has no predicate; choosing it switches parsing into the nested filter
			// that GetFilter returns for the "UserGroup." lead.
			Op = new PredicateMap("dbo", "UserGroupTypes", "UserGroupDot", "UserGroup.", null);
			_options.Add(Op);
			if (!MemberOpts) {
				Op = new PredicateMap("dbo", "UserGroupTypes", "", "(", null);
				Op.Description = "Sub-expression";
				_options.Add(Op);
				}
			if (!MemberOpts) {
				Op = new PredicateMap("dbo", "UserGroupTypes", "", "!", null);
				Op.Description = "Not";
				_options.Add(Op);
				}
			// The alternate list holds only the sub-expression entry, and it stays empty when
			// MemberOpts is true.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts) {
				Op = new PredicateMap("dbo", "UserGroupTypes", "", "(", null);
				Op.Description = "Sub-expression";
				_alterOptions.Add(Op);
				}
			MemberAccess = MemberOpts;
			}

            protected UserGroupFilter _UserGroup
            {
                get { return __UserGroup; }
                set { __UserGroup = value; }
            }

            /// <summary>
            /// Copies use the parameterless constructor, so they always get the non-member option
            /// set; only EOF is carried over.
            /// </summary>
            public override IExpressionNode CreateNew() {
                return new UserGroupTypeFilter() { EOF = this.EOF };
            }

            public override FilterExpr CreateNew(bool host) { 
                return new UserGroupTypeFilter() { IsHost = host, EOF = this.EOF };
            }

            public override List<PredicateMap> Options
            {
                get {
                    // When a child unary operator is set, or a unary operator is set on a
                    // non-group node, only the alternate options are offered.
                    if (childUop != null || (Uop != null && IsGroup == false)) return _alterOptions;
                    return _options;
                }
            }

			public override bool IsParentAccess(string Lead) {
				return Lead == "UserGroup.";
				}

			/// <summary>
			/// Only "UserGroup." yields a filter, and any other lead returns null. The nested
			/// filter is created on first use and reused afterwards, with OutterExpr pointing back
			/// to this node.
			/// </summary>
			public override IExpressionNode GetFilter(string Lead) {
				switch(Lead) {
				    case "UserGroup.":
					    if (_UserGroup == null) {
						_UserGroup = new UserGroupFilter(true);
						_UserGroup.OutterExpr = this;
						}
					    return _UserGroup;
                    }
				return null;
				}

			public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) {
				MemberExpression obj;
				bool iscollection = false;
				string SubReport;
				
				if (_UserGroup != null) {
					Expression Predicate;
					// When p is given, the Any call runs on p's UserGroupEnum. The collection kind
					// is still taken from d's member.
					if (p != null) p = Expression.PropertyOrField(p, "UserGroupEnum");
					obj = Expression.PropertyOrField(d, "UserGroupEnum");
					// The member's interfaces decide between Queryable.Any and Enumerable.Any, so
					// a queryable source keeps its predicate as an expression tree.
					iscollection = obj.Type.GetInterfaces().Where((Type t) => t.Name == "IQueryable").Any();
					ParameterExpression parameterExpression = Expression.Parameter(typeof(UserGroup), "x");
					// The nested filter builds the predicate body over parameter x and returns its
					// readable text in SubReport.
					Predicate = _UserGroup.Output(parameterExpression, null, translatestr, out SubReport);
					LambdaExpression w = Expression.Lambda<Func<UserGroup, bool>>(Predicate, new ParameterExpression[]{parameterExpression});
					Expression objExpr = p == null?(Expression)obj:p;
					MethodInfo miGeneric;
					if (!iscollection) {
						MethodInfo[] mii = typeof(System.Linq.Enumerable).GetMethods();
						// This picks the generic two-argument overload Any<T>(IEnumerable<T>,
						// Func<T,bool>). The one-argument overload fails the parameter count, and
						// Single throws unless exactly one method matches.
						miGeneric = (from m in mii where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod 
							&& m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType 
							&& m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) 
							&& m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>) select m).Single();
						miGeneric = miGeneric.MakeGenericMethod(typeof(UserGroup));
						}
					else { 
						MethodInfo[] mii = typeof(System.Linq.Queryable).GetMethods();
						miGeneric = (from m in mii where m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod 
							&& m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[1].ParameterType.IsGenericType 
							&& m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) 
							&& m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>) select m).Single();
						// Queryable.Any takes the lambda as Expression<Func<UserGroup,bool>>, so
						// its single type argument is the element type.
						miGeneric = miGeneric.MakeGenericMethod(typeof(UserGroup));
						}
					// The static call is true when at least one related UserGroup satisfies the
					// nested predicate.
					MethodCallExpression anyexp = Expression.Call(null, miGeneric, new Expression[]{objExpr, w});
					// Readable text is built only when translatestr is set; otherwise strexpr is
					// empty.
					strexpr = translatestr?string.Format(
					    Resources.StringResources.MemberAccessFmt,
						LexicContext.TranslateResource("UserGroup", null), //'UserGroup'
						SubReport
						):"";
					return anyexp;
					}			
			    return (base.ChainTrans(d, p, translatestr, out strexpr));
			    }
		
			public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) {	
				if (_UserGroup != null) {
					// One type links to many groups, so the join is marked as needing unique
					// results before it is used.
					joins.UniqueRequired = true;
					UserGroupTypeRepoBase kresource = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupTypeRepo();
					UserGroupType Entity = entity as UserGroupType;
					if (Entity != null) {
						Entity.UserGroups = null;
					}

					SetRefInfo JManager;
					// An existing "_UserGroup_" join at the current level is reused, so repeated
					// UserGroup conditions share one join; SingleOrDefault throws if more than one
					// is present.
					if (joins.CurrentRef == null) JManager = joins.RefRoots.Where((SetRefInfo d) => d.MemberRef == "_UserGroup_").SingleOrDefault();
					else JManager = joins.CurrentRef.ChildRefs.Where((SetRefInfo d) => d.MemberRef == "_UserGroup_").SingleOrDefault();

					if (JManager == null) {
						if (joins.CurrentRef == null) {
							// A new join at root level links UserGroupTypes.ID to
							// UserGroups.GroupTypeID, with both schemas mapped through rspecs.
							JManager = new SetRefInfo() {JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[]{"GroupTypeID"}, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "UserGroupTypes", CurrKeys_ = new string[]{"ID"}, MemberRef = "_UserGroup_"};
							joins.RefRoots.Add(JManager);
							}
					    else {
							JManager = new SetRefInfo() {JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[]{"GroupTypeID"}, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "UserGroupTypes", CurrKeys_ = new string[]{"ID"}, MemberRef = "_UserGroup_"};
							joins.CurrentRef.ChildRefs.Add(JManager);
							// A child join records its parent so that GetRefPath can build the
							// path through the enclosing joins.
							JManager.ParentRef = joins.CurrentRef;
							}
						}
					// The current join is saved and made the target of the nested SQL, so that
					// column paths resolve under it.
					SetRefInfo saveJRef = joins.CurrentRef;
					joins.CurrentRef = JManager;
					
					JManager.SetRef = kresource;
					// Columns written by the nested filter are prefixed with this join's path and
					// a trailing dot.
					sqlexpr.CurrentPath = JManager.GetRefPath("_") + ".";
					sqlexpr.PathAppended = true;
					string sbq;
					_UserGroup.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out sbq);
					expr = translatestr?string.Format(
						Resources.StringResources.MemberAccessFmt,
						LexicContext.TranslateResource("UserGroup", null), //'UserGroup'
						sbq
						):"";
					// Restoring the saved join makes conditions after this one resolve against the
					// outer level again.
					joins.CurrentRef = saveJRef;
					}
			    else {
				    base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
				    }
			    }	
            }
    }
