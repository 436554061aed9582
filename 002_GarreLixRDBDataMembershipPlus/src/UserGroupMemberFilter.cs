/*
 * Builds the query-editor node for UserGroupMember rows. Its options include two GUID keys, three
 * nullable flags and the UserGroupRef and UserRef leads. Choosing a lead makes GetFilter create
 * and cache a nested UserGroupFilter or UserFilter. ChainTrans and SqlChainTrans then route
 * translation into that nested filter. ChainTrans wraps the nested result in a member access,
 * while SqlChainTrans registers a keyed join in the shared SetRefTree, points the tree and the SQL
 * path at it while the nested filter writes its SQL, and then restores the previous position. If
 * neither nested filter was created, both translators defer to the base class.
 */
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	#region Filter Class

	
	/// <summary>
	/// The filter keeps one lazily created nested filter for each of its two references.
	/// </summary>
	public  class UserGroupMemberFilter : FilterExpr
	{
		/// <summary>
		/// The predicates shown when no unary operator governs this node.
		/// </summary>
		private List<PredicateMap> _options;
		public UserGroupMemberFilter() : this(false) {}

		private UserGroupFilter __UserGroupRef = null ;
		private UserFilter __UserRef = null ;

		protected System.Type EntityType = null;
		/// <summary>
		/// With MemberOpts true, as used for filters reached through a reference, the "(" and "!"
		/// entries are skipped and the alternate list is left empty.
		/// </summary>
		public UserGroupMemberFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(UserGroupMember);
			PredicateMap ValuePredicate ;
			// Both key columns are GUIDs held in string predicates and tagged with a
			// uniqueidentifier type.
			StringPredicate p1 = (new StringPredicate("dbo","UserGroupMembers",typeof(UserGroupMember), typeof(string),"UserGroupID", "UserGroupID", false,false));
			p1.xType_ = "GUID";
			p1.dbType_ = "UniqueIdentifier NOT NULL";
			p1.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "UserGroupID", "UserGroupID", p1);
			_options.Add(ValuePredicate);
			StringPredicate p2 = (new StringPredicate("dbo","UserGroupMembers",typeof(UserGroupMember), typeof(string),"UserID", "UserID", false,false));
			p2.xType_ = "GUID";
			p2.dbType_ = "UniqueIdentifier NOT NULL";
			p2.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "UserID", "UserID", p2);
			_options.Add(ValuePredicate);
			// The three flag predicates are built with typeof(bool?) and both trailing arguments
			// set to true.
			BoolPredicate p3 = (new BoolPredicate("dbo","UserGroupMembers",typeof(UserGroupMember), typeof(bool?),"AccessDenied", "AccessDenied", true,true));
			p3.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "AccessDenied", "AccessDenied", p3);
			_options.Add(ValuePredicate);
			BoolPredicate p4 = (new BoolPredicate("dbo","UserGroupMembers",typeof(UserGroupMember), typeof(bool?),"ActivityNotification", "ActivityNotification", true,true));
			p4.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "ActivityNotification", "ActivityNotification", p4);
			_options.Add(ValuePredicate);
			BoolPredicate p5 = (new BoolPredicate("dbo","UserGroupMembers",typeof(UserGroupMember), typeof(bool?),"SubscribedTo", "SubscribedTo", true,true));
			p5.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "SubscribedTo", "SubscribedTo", p5);
			_options.Add(ValuePredicate);
			// These options have no predicate and act as navigation leads handled by GetFilter.
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "UserGroupRefDot", "UserGroupRef.");
			_options.Add(ValuePredicate);
			ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "UserRefDot", "UserRef.");
			_options.Add(ValuePredicate);
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "", "(");
				ValuePredicate.Description = "Sub-expression";
				_options.Add(ValuePredicate);
			}
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "", "!");
				ValuePredicate.Description = "Not";
				_options.Add(ValuePredicate);
			}
			// Options switches to this list under a unary operator; for a top-level filter it
			// offers only a parenthesised sub-expression.
			_alterOptions = new List<PredicateMap>();
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupMembers", "", "(");
				ValuePredicate.Description = "Sub-expression";
				_alterOptions.Add(ValuePredicate);
			}
			MemberAccess = MemberOpts;
		}
		protected UserGroupFilter _UserGroupRef
		{
		    get
		    {
		        return __UserGroupRef ;
		    }
		    set
		    {
		        __UserGroupRef = value;
		    }
		}
		protected UserFilter _UserRef
		{
		    get
		    {
		        return __UserRef ;
		    }
		    set
		    {
		        __UserRef = value;
		    }
		}

		/// <summary>
		/// The new node shares only the EOF setting with this one.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new UserGroupMemberFilter(){EOF = EOF} ;
		}
		public override FilterExpr CreateNew(bool host)
		{
			return new UserGroupMemberFilter(){IsHost = host, EOF = EOF} ;
		}
		public override List<PredicateMap> Options 
		{
			get
			{
				// The alternate list applies when a child has a unary operator, or when this node
				// has one and is not a group.
				if(childUop != null || (Uop != null && !IsGroup)) return _alterOptions ;
				return _options ;
			}
		}
		public override bool IsParentAccess(string Lead)
		{
			// Both strings must match the lead options in the constructor and the cases in
			// GetFilter.
			return Lead == "UserGroupRef." || Lead == "UserRef."; 
		}

		/// <summary>
		/// The first call for a lead creates the nested filter and later calls return it again; a
		/// lead other than the two listed returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch(Lead)
			{
				case "UserGroupRef.":
				{
					if(_UserGroupRef == null)
					{
						// The nested UserGroupFilter is built in member mode and points back to
						// this node through OutterExpr.
						_UserGroupRef = new UserGroupFilter(true);
						_UserGroupRef.OutterExpr = this ;
					}
					return _UserGroupRef ;
				}
				case "UserRef.":
				{
					if(_UserRef == null)
					{
						_UserRef = new UserFilter(true);
						_UserRef.OutterExpr = this ;
					}
					return _UserRef ;
				}
			}
			return null;
		}

		/// <summary>
		/// When both references are set, UserGroupRef takes priority and UserRef is ignored. A
		/// non-null p is projected onto the same member as d, so both expressions stay aligned for
		/// the nested Output call.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) 
		{
			string v_0 = "";
			Expression v_1;
			if (_UserGroupRef != null)
			{
				if(p != null)
					p = Expression.PropertyOrField(p, "UserGroupRef");
				v_1 = _UserGroupRef.Output(Expression.PropertyOrField(d, "UserGroupRef"), p, translatestr, out v_0);
				strexpr = translatestr?string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef", null), v_0):""; 
				return v_1;
			}
			else if (_UserRef != null)
			{
				if(p != null)
					p = Expression.PropertyOrField(p, "UserRef");
				v_1 = _UserRef.Output(Expression.PropertyOrField(d, "UserRef"), p, translatestr, out v_0);
				strexpr = translatestr?string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), v_0):""; 
				return v_1;
			}
			else
				return base.ChainTrans(d, p, translatestr, out strexpr);
		}

		/// <summary>
		/// Only one reference is rendered per call, UserGroupRef first, and the base implementation
		/// handles the case where neither was created.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) 
		{
			string v_0 = "";
			if (_UserGroupRef != null)
			{
				joins.UniqueRequired = false; 
				UserGroupMemberRepoBase v_1 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupMemberRepo();
				// For a UserGroupMember passed as entity, a missing UserGroupRef is loaded through
				// the repository before the nested filter sees it; for other or null entities the
				// nested filter gets null.
				UserGroupMember v_2 = entity as UserGroupMember;
				if (v_2 != null)
				{
					if(v_2.UserGroupRef == null)
						v_2.UserGroupRef = v_1.LoadUpperUserGroupRef(cntx, v_2);
				}
			
				SetRefInfo v_3, v_4;
				// The join node is searched among the roots at top level, or among the current
				// node's children when already inside a reference, and is created only if absent,
				// so repeated use of UserGroupRef reuses one join.
				if (joins.CurrentRef == null)
				{
					v_3 = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
					if (v_3 == null)
					{
						v_3 = new SetRefInfo();
						v_3.JointSetPath_ = rspecs.mapSchema("dbo");
						v_3.JointSetName_ = "UserGroups";  
						v_3.JointKeys_ = new[] {"ID"};  
						v_3.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_3.CurrSetName_ = "UserGroupMembers";  
						// The join matches UserGroupMembers.UserGroupID to UserGroups.ID.
						v_3.CurrKeys_ = new[] {"UserGroupID"};  
						v_3.MemberRef = "_UserGroupRef_";  
						joins.RefRoots.Add(v_3);
					}
				}
				else
				{
					v_3 = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
					if (v_3 == null)
					{
						v_3 = new SetRefInfo();
						v_3.JointSetPath_ = rspecs.mapSchema("dbo");
						v_3.JointSetName_ = "UserGroups";  
						v_3.JointKeys_ = new[] {"ID"};  
						v_3.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_3.CurrSetName_ = "UserGroupMembers";  
						v_3.CurrKeys_ = new[] {"UserGroupID"};  
						v_3.MemberRef = "_UserGroupRef_";  
						joins.CurrentRef.ChildRefs.Add(v_3);
						v_3.ParentRef = joins.CurrentRef;
					}
				}
				// Swapping CurrentRef for the duration of ToSql lets deeper references nest under
				// this join; restoring it afterwards keeps later siblings at the original level.
				v_4 = joins.CurrentRef ;
				joins.CurrentRef = v_3;
				// The repository is attached to the join node as its joint set.
				v_3.SetRef = (IJointSet)v_1;
				// The SQL expression's path is set to this join's path plus a dot, so nested
				// column references are qualified by it.
				sqlexpr.CurrentPath = v_3.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserGroupRef.ToSql(cntx, rspecs, sqlexpr, joins, v_2 != null ? v_2.UserGroupRef : null, translatestr, out v_0);
				expr = translatestr?string.Format(MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef"), v_0):""; 
				joins.CurrentRef = v_4;
			}
			else if (_UserRef != null)
			{
				// This branch mirrors UserGroupRef, joining UserGroupMembers.UserID to Users.ID
				// under the tag "_UserRef_".
				joins.UniqueRequired = false; 
				UserGroupMemberRepoBase v_5 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupMemberRepo();
				UserGroupMember v_6 = entity as UserGroupMember;
				if (v_6 != null)
				{
					if(v_6.UserRef == null)
						v_6.UserRef = v_5.LoadUpperUserRef(cntx, v_6);
				}
			
				SetRefInfo v_7, v_8;
				if (joins.CurrentRef == null)
				{
					// At the root level an existing "_UserRef_" node is reused instead of being
					// added again.
					v_7 = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if (v_7 == null)
					{
						v_7 = new SetRefInfo();
						v_7.JointSetPath_ = rspecs.mapSchema("dbo");
						v_7.JointSetName_ = "Users";  
						v_7.JointKeys_ = new[] {"ID"};  
						v_7.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_7.CurrSetName_ = "UserGroupMembers";  
						v_7.CurrKeys_ = new[] {"UserID"};  
						v_7.MemberRef = "_UserRef_";  
						joins.RefRoots.Add(v_7);
					}
				}
				else
				{
					v_7 = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if (v_7 == null)
					{
						v_7 = new SetRefInfo();
						v_7.JointSetPath_ = rspecs.mapSchema("dbo");
						v_7.JointSetName_ = "Users";  
						v_7.JointKeys_ = new[] {"ID"};  
						v_7.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_7.CurrSetName_ = "UserGroupMembers";  
						v_7.CurrKeys_ = new[] {"UserID"};  
						v_7.MemberRef = "_UserRef_";  
						joins.CurrentRef.ChildRefs.Add(v_7);
						v_7.ParentRef = joins.CurrentRef;
					}
				}
				v_8 = joins.CurrentRef ;
				joins.CurrentRef = v_7;
				v_7.SetRef = (IJointSet)v_5;
				sqlexpr.CurrentPath = v_7.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserRef.ToSql(cntx, rspecs, sqlexpr, joins, v_6 != null ? v_6.UserRef : null, translatestr, out v_0);
				// When translatestr is false the readable text is left empty.
				expr = translatestr?string.Format(MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef"), v_0):""; 
				joins.CurrentRef = v_8;
			}
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
	
	
	#endregion
	
}
