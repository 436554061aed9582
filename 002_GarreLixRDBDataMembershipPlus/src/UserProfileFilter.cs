/*
 * Builds a filter-expression node for UserProfile entities that offers a fixed menu of predicates
 * over the UserProfiles columns, plus three navigation leads into related Application,
 * UserProfileType and User filters. The constructor fills two option lists, and Options picks
 * between them depending on whether a unary operator is pending. When a lead such as "UserRef." is
 * chosen, GetFilter creates and caches a child filter. The cached child then drives ChainTrans,
 * which builds a LINQ member-access expression, and SqlChainTrans, which records a join in a
 * SetRefTree before the child emits its SQL. Only the first non-null child, checked in the order
 * Application, UserProfileType, User, is translated; with none set, the base class translates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{

    /// <summary>
    ///  Filter of UserProfiles
    /// </summary>
    		
	public class UserProfileFilter : FilterExpr
	{
		/// <summary>
		/// Full menu of predicate maps, filled once in the constructor and returned by Options
		/// unless a unary operator is pending.
		/// </summary>
		private List<PredicateMap> _options;

		/// <summary>
		/// Builds a top-level filter (MemberOpts false), so the "(" and "!" entries are included.
		/// </summary>
		public UserProfileFilter() : this(false)
		{
		}

		/// <summary>
		/// Child filters created on demand by GetFilter; a non-null field means the expression
		/// navigates through that reference, and it selects the branch taken in ChainTrans and
		/// SqlChainTrans.
		/// </summary>
		private Application_Filter __Application_Ref = null;
		private UserProfileTypeFilter __UserProfileTypeRef = null;
		private UserFilter __UserRef = null;

		protected System.Type EntityType = null;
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

		protected UserProfileTypeFilter _UserProfileTypeRef
		{
			get
			{
				return __UserProfileTypeRef;
			}
			set
			{
				__UserProfileTypeRef = value;
			}
		}

		protected UserFilter _UserRef
		{
			get
			{
				return __UserRef;
			}
			set
			{
				__UserRef = value;
			}
		}

		/// <summary>
		/// MemberOpts is true when the filter is nested under another one, as GetFilter does for
		/// its children; in that mode the sub-expression and negation entries are left out.
		/// </summary>
		public UserProfileFilter(bool MemberOpts) : base()
		{
			_options = new List<PredicateMap>();
		
			EntityType = typeof(UserProfile);

			PredicateMap mx;
			// ID is a non-nullable Int64 column; the parser turns entered text into a long, so
			// non-numeric or overflowing text makes long.Parse throw.
			NumericPredicate px1 = new NumericPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof (System.Int64), "ID", "ID", false, false, (v) =>
			{
				return long.Parse(v);
			});
			// Each predicate is pointed back at this filter through Parent_ before it is wrapped
			// in a PredicateMap.
			px1.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "ID", "ID", px1);
			_options.Add(mx);

			// Across these predicates the first boolean flag is true exactly for the columns whose
			// type or dbType_ marks them nullable here: StringValue, ValueMimeType, UserID and the
			// two DateTime columns.
			StringPredicate px2 = new StringPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(System.String), "PropName", "PropName", false, false);
			// xType_ and dbType_ record the logical type and the column's database type alongside
			// the CLR type.
			px2.xType_ = "String"; px2.dbType_ = "NVarChar";
			px2.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "PropName", "PropName", px2);
			_options.Add(mx);

			// Both time columns are nullable DateTime values tagged with DateTimeKind.Utc.
			DateTimePredicate px3 = new DateTimePredicate("dbo", "UserProfiles", typeof(UserProfile), typeof (System.Nullable<System.DateTime>), "LastAccessTime", "LastAccessTime", true, true, System.DateTimeKind.Utc);
			px3.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "LastAccessTime", "LastAccessTime", px3);
			_options.Add(mx);

			px3 = new DateTimePredicate("dbo", "UserProfiles", typeof(UserProfile), typeof (System.Nullable<System.DateTime>), "LastUpdateTime", "LastUpdateTime", true, true, System.DateTimeKind.Utc);
			px3.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "LastUpdateTime", "LastUpdateTime", px3);
			_options.Add(mx);

			px2 = new StringPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(System.String), "StringValue", "StringValue", true, false);
			px2.xType_ = "String"; px2.dbType_ = "NVarChar";
			px2.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "StringValue", "StringValue", px2);
			_options.Add(mx);

			px2 = new StringPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(System.String), "ValueMimeType", "ValueMimeType", true, false);
			// ValueMimeType is declared VarChar, unlike the NVarChar text columns above.
			px2.xType_ = "String"; px2.dbType_ = "VarChar";
			px2.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "ValueMimeType", "ValueMimeType", px2);
			_options.Add(mx);

			// ApplicationID is a required GUID handled as a string predicate; SqlChainTrans joins
			// it to Applications.ID.
			px2 = new StringPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(System.String), "ApplicationID", "ApplicationID", false, false);
			px2.xType_ = "GUID"; px2.dbType_ = "UniqueIdentifier NOT NULL";
			px2.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "ApplicationID", "ApplicationID", px2);
			_options.Add(mx);

			// TypeID is an Int32 parsed with int.Parse; it is the key joined to
			// UserProfileTypes.ID.
			px1 = new NumericPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof (System.Int32), "TypeID", "TypeID", false, false, (v) =>
			{
				return int.Parse(v);
			});
			px1.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "TypeID", "TypeID", px1);
			_options.Add(mx);

			// UserID is an optional GUID, so a profile may have no User; this is why the UserRef
			// branches below test for null.
			px2 = new StringPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(System.String), "UserID", "UserID", true, false);
			px2.xType_ = "GUID"; px2.dbType_ = "UniqueIdentifier NULL";
			px2.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "UserID", "UserID", px2);
			_options.Add(mx);

			// Lead entries carry no predicate; their keys end in a dot and match the strings
			// IsParentAccess and GetFilter recognise, switching input to a child filter.
			mx = new PredicateMap("dbo", "UserProfiles", "Application_RefDot", "Application_Ref.", null);
			_options.Add(mx);

			mx = new PredicateMap("dbo", "UserProfiles", "UserProfileTypeRefDot", "UserProfileTypeRef.", null);
			_options.Add(mx);

			mx = new PredicateMap("dbo", "UserProfiles", "UserRefDot", "UserRef.", null);
			_options.Add(mx);

			// Compares the whole User reference through the UserID key rather than one column.
			ObjectPredicate px13 = new ObjectPredicate("dbo", "UserProfiles", typeof(UserProfile), typeof(User), "UserRef", "UserRef", "UserID", "UserID", true, false);
			px13.Parent_ = this;
			mx = new PredicateMap("dbo", "UserProfiles", "UserRef", "UserRef", px13);
			_options.Add(mx);

			// Grouping and negation are offered only for top-level filters.
			if (!MemberOpts)
			{
				mx = new PredicateMap("dbo", "UserProfiles", "", "(", null);
				mx.Description = "Sub-expression";
				_options.Add(mx);
			}

			if (!MemberOpts)
			{
				mx = new PredicateMap("dbo", "UserProfiles", "", "!", null);
				mx.Description = "Not";
				_options.Add(mx);
			}

			// Reduced menu used while a unary operator is pending; for a top-level filter it holds
			// only "(", and for a member filter it is empty.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				mx = new PredicateMap("dbo", "UserProfiles", "", "(", null);
				mx.Description = "Sub-expression";
				_alterOptions.Add(mx);
			}

			// Records the mode the options were built for.
			MemberAccess = MemberOpts;
		}

		/// <summary>
		/// The copy keeps only EOF and is always built top-level by the parameterless constructor,
		/// whatever MemberOpts this instance had.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new UserProfileFilter() { EOF = this.EOF };
		}

		/// <summary>
		/// Same as CreateNew, but also carries the host flag given by the caller.
		/// </summary>
		public override FilterExpr CreateNew(bool host)
		{
			return new UserProfileFilter() { IsHost = host, EOF = this.EOF };
		}

		public override List<PredicateMap> Options
		{
			get
			{
				// A pending child unary operator, or a pending operator on a node that is not a
				// group, restricts choices to _alterOptions.
				if (childUop != null || (Uop != null && !IsGroup))
					return _alterOptions;

				return _options;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match that includes the trailing dot, so "UserRef" without the dot
		/// is not treated as a lead.
		/// </summary>
		public override bool IsParentAccess(string Lead)
		{
            return Lead == "Application_Ref." ||
                   Lead == "UserProfileTypeRef." ||
                   Lead == "UserRef.";
		}

		/// <summary>
		/// Creates each child filter on first request and caches it, so asking again for the same
		/// lead returns the same instance with whatever has been entered into it. OutterExpr links
		/// the child back to this filter. Any other lead returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
                case "Application_Ref.":
                    if (_Application_Ref == null)
                    {
                        _Application_Ref = new Application_Filter(true);
			            _Application_Ref.OutterExpr = this;
                    }	
					return _Application_Ref;
                case "UserProfileTypeRef.":
                    if (_UserProfileTypeRef == null)
                    {
                        _UserProfileTypeRef = new UserProfileTypeFilter(true);
			            _UserProfileTypeRef.OutterExpr = this;
                    }	
					return _UserProfileTypeRef;
                case "UserRef.":
                    if (_UserRef == null)
                    {
                        _UserRef = new UserFilter(true);
			            _UserRef.OutterExpr = this;
                    }	
					return _UserRef;
                default:
 					break;
			}
            return null;
	    }

        /// <summary>
        /// d is the expression for the entity being filtered and p is an optional second expression
        /// advanced in parallel; the first non-null child builds its predicate over d's matching
        /// member.
        /// </summary>
        public override System.Linq.Expressions.Expression ChainTrans(System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, bool translatestr, out string strexpr)
        {
            if (_Application_Ref != null)
            {
                // p is moved onto the same member as d so both stay aligned; a null p stays null.
                if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "Application_Ref");
                string ussexpr;
                var xexp = _Application_Ref.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out ussexpr);
                // The readable text wraps the child's text in MemberAccessFmt with the translated
                // member name; it is empty when translatestr is false.
                strexpr = (translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), ussexpr) : "");
                return xexp;
            }
            else if (_UserProfileTypeRef != null)
            {
                if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "UserProfileTypeRef");
                string ussexpr;
                var xexp = _UserProfileTypeRef.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "UserProfileTypeRef"), p, translatestr, out ussexpr);
                strexpr = (translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfileTypeRef", null), ussexpr) : "");
                return xexp;
            }
            else if (_UserRef != null)
            {
                // Nullable reference handling
                if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "UserRef");
                // UserRef may be null, so the child's predicate is joined with "UserRef != null"
                // through AndAlso. For a profile whose UserRef is null the left side is false, and
                // the child predicate is never evaluated against the missing User.
                System.Linq.Expressions.BinaryExpression dx = System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.PropertyOrField(d, "UserRef"), System.Linq.Expressions.Expression.Constant(null));

                string bsexpr;
                var exp = _UserRef.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "UserRef"), p, translatestr, out bsexpr);
                var exp_2 = System.Linq.Expressions.Expression.AndAlso(dx, exp);

                strexpr = (translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), bsexpr) : "");
                return exp_2;
            }
            else
                return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        /// <summary>
        /// Converts text to a long, throwing on non-numeric or overflowing input.
        /// </summary>
        static ValueParser longParser = (v) =>
        {
            return long.Parse(v);
        };

        /// <summary>
        /// Converts text to an int, with the same failure behaviour as int.Parse.
        /// </summary>
        static ValueParser intParser = (v) =>
        {
            return int.Parse(v);
        };

        /// <summary>
        /// Finds an existing join node by its MemberRef tag; the root and child selectors test the
        /// same tag and are applied to RefRoots and ChildRefs respectively.
        /// </summary>
        static Func<SetRefInfo, bool> isApplicationRefRoot = (d) => d.MemberRef == "_Application_Ref_";

        static Func<SetRefInfo, bool> isApplicationRefChild = (d) => d.MemberRef == "_Application_Ref_";

        static Func<SetRefInfo, bool> isProfileTypeRefRoot = (d) => d.MemberRef == "_UserProfileTypeRef_";

        static Func<SetRefInfo, bool> isProfileTypeRefChild = (d) => d.MemberRef == "_UserProfileTypeRef_";

        static Func<SetRefInfo, bool> isUserRefRoot = (d) => d.MemberRef == "_UserRef_";

        static Func<SetRefInfo, bool> isUserRefChild = (d) => d.MemberRef == "_UserRef_";

        /// <summary>
        /// For the active child reference, finds or adds a join node, makes it the current node
        /// while the child filter writes its SQL into sqlexpr, then restores the previous node.
        /// With no child set, the base class translates.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            if (_Application_Ref != null)
            {
            	joins.UniqueRequired = false;
            	
			// The repository is used both to load the related entity when one is missing and as
			// the SetRef of the join node.
			UserProfileRepoBase dbb = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserProfileRepo();
            UserProfile profile = entity as UserProfile;
            SetRefInfo sf;
                
                if (profile != null)
                {
                    // When an entity is supplied, its Application is loaded if absent, so the
                    // child filter receives the related object instead of null.
                    if (profile.Application_Ref == null) profile.Application_Ref = dbb.LoadUpperApplication_Ref(cntx, profile);
                }

            	// With no current node the join is at the top level and is looked up in RefRoots;
            	// otherwise it is looked up among the current node's children. SingleOrDefault
            	// reuses one node per reference at each level and throws if two nodes carry the
            	// same tag.
            	if (joins.CurrentRef == null)
            	{                   
			        sf = joins.RefRoots.Where(isApplicationRefRoot).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			// Describes the join UserProfiles.ApplicationID = Applications.ID, with
            			// both schemas mapped through rspecs.
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "Applications";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "ApplicationID" };
			            
			            sf.MemberRef = "_Application_Ref_";
			            joins.RefRoots.Add(sf);
            		}		
            		
            	}
            	else
            	{
					sf = joins.CurrentRef.ChildRefs.Where(isApplicationRefChild).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "Applications";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "ApplicationID" };
			            
			            sf.MemberRef = "_Application_Ref_";
			            joins.CurrentRef.ChildRefs.Add(sf);
			            // ParentRef links the new child node to the current one, so that
			            // GetRefPath can walk up the tree.
			            sf.ParentRef = joins.CurrentRef;
            		}		
            	}

            

			// The current node is saved so it can be restored after the child writes its SQL;
			// otherwise later sibling conditions would attach beneath this join.
			SetRefInfo bb = joins.CurrentRef;                           
			  	joins.CurrentRef = sf;
			    sf.SetRef = dbb;
			    
			    // Member names the child writes are prefixed with this join's path, joined by "_"
			    // and ending in a dot.
			    sqlexpr.CurrentPath = sf.GetRefPath("_") + ".";
			    sqlexpr.PathAppended = true;
			    
				string ssexpr;			  
				// Passes the profile's Application when an entity was given, and null otherwise.
				_Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, (UserProfile)null == profile ? null : profile.Application_Ref, translatestr, out ssexpr);
				expr = translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), ssexpr) : "";

                // Returns the tree to the level it was at on entry.
                joins.CurrentRef = bb;
            }
            else if (_UserProfileTypeRef != null)
            {
            	joins.UniqueRequired = false;
            	
			// Same steps as the Application branch, for the UserProfileTypes join on TypeID.
			UserProfileRepoBase dbb = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserProfileRepo();
            UserProfile profile = entity as UserProfile;
            SetRefInfo sf;
                
                if (profile != null)
                {
                    // The type reference is loaded whenever it is missing, since TypeID is
                    // required.
                    if (profile.UserProfileTypeRef == null) profile.UserProfileTypeRef = dbb.LoadUpperUserProfileTypeRef(cntx, profile);
                }

            	if (joins.CurrentRef == null)
            	{                   
			        sf = joins.RefRoots.Where(isProfileTypeRefRoot).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			// Describes the join UserProfiles.TypeID = UserProfileTypes.ID.
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "UserProfileTypes";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "TypeID" };
			            
			            sf.MemberRef = "_UserProfileTypeRef_";
			            joins.RefRoots.Add(sf);
            		}		
            		
            	}
            	else
            	{
					sf = joins.CurrentRef.ChildRefs.Where(isProfileTypeRefChild).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "UserProfileTypes";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "TypeID" };
			            
			            sf.MemberRef = "_UserProfileTypeRef_";
			            joins.CurrentRef.ChildRefs.Add(sf);
			            sf.ParentRef = joins.CurrentRef;
            		}		
            	}

            

			SetRefInfo bb = joins.CurrentRef;                           
			  	joins.CurrentRef = sf;
			    sf.SetRef = dbb;
			    
			    sqlexpr.CurrentPath = sf.GetRefPath("_") + ".";
			    sqlexpr.PathAppended = true;
			    
				string ssexpr;			  
				_UserProfileTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, (UserProfile)null == profile ? null : profile.UserProfileTypeRef, translatestr, out ssexpr);
				expr = translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfileTypeRef", null), ssexpr) : "";

                // Restores the saved join node.
                joins.CurrentRef = bb;
            }
            else if (_UserRef != null)
            {
            	joins.UniqueRequired = false;
            	
			// Same steps again, for the optional Users join on UserID.
			UserProfileRepoBase dbb = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserProfileRepo();
            UserProfile profile = entity as UserProfile;
            SetRefInfo sf;
                
                if (profile != null)
                {
                    // The User is loaded only when UserID has a value, since profiles without a
                    // user have nothing to load.
                    if (profile.UserID != null && profile.UserRef == null) profile.UserRef = dbb.LoadUpperUserRef(cntx, profile);
                }

            	if (joins.CurrentRef == null)
            	{                   
			        sf = joins.RefRoots.Where(isUserRefRoot).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			// Describes the join UserProfiles.UserID = Users.ID.
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "Users";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "UserID" };
			            
			            sf.MemberRef = "_UserRef_";
			            joins.RefRoots.Add(sf);
            		}		
            		
            	}
            	else
            	{
					sf = joins.CurrentRef.ChildRefs.Where(isUserRefChild).SingleOrDefault();                         
			            
                    if (sf == null)
            		{
            			sf = new SetRefInfo();
                        sf.JointSetPath_ = rspecs.mapSchema("dbo");
			            sf.JointSetName_ = "Users";
			            sf.JointKeys_ = new string[] { "ID" };
			            
			            sf.CurrSetPath_ = rspecs.mapSchema("dbo");
			            sf.CurrSetName_ = "UserProfiles";
			            sf.CurrKeys_ = new string[] { "UserID" };
			            
			            sf.MemberRef = "_UserRef_";
			            joins.CurrentRef.ChildRefs.Add(sf);
			            sf.ParentRef = joins.CurrentRef;
            		}		
            	}

            

			SetRefInfo bb = joins.CurrentRef;                           
			  	joins.CurrentRef = sf;
			    sf.SetRef = dbb;
			    
			    sqlexpr.CurrentPath = sf.GetRefPath("_") + ".";
			    sqlexpr.PathAppended = true;
			    
				string ssexpr;			  
				// profile.UserRef can still be null here, when UserID is null, and the child
				// receives that null.
				_UserRef.ToSql(cntx, rspecs, sqlexpr, joins, (UserProfile)null == profile ? null : profile.UserRef, translatestr, out ssexpr);
				expr = translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), ssexpr) : "";

                // Restores the saved join node before returning.
                joins.CurrentRef = bb;
            }
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
	}
}
