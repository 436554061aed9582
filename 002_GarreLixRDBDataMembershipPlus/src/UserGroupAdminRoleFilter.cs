/*
 * Builds the query-editor node for UserGroupAdminRole rows. The constructor lists the column
 * predicates and the two reference leads that can be picked next. GetFilter creates the nested
 * Role or UserGroup filter on demand when a lead is chosen. Once a nested filter exists,
 * ChainTrans turns it into a LINQ member access on the entity, and SqlChainTrans adds a join node
 * to the SetRefTree and writes the nested filter's SQL under that join. Both translators check
 * RoleRef before UserGroupRef and fall back to the base class when neither nested filter was
 * created, so GetFilter must run before a reference can be followed.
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
	/// Each instance holds at most one nested filter per reference, created on first request and
	/// kept for the node's lifetime.
	/// </summary>
	public  class UserGroupAdminRoleFilter : FilterExpr
	{
		/// <summary>
		/// The predicates offered when no unary operator applies to this node; see Options.
		/// </summary>
		private List<PredicateMap> _options;
		public UserGroupAdminRoleFilter() : this(false) {}

		private RoleFilter __RoleRef = null ;
		private UserGroupFilter __UserGroupRef = null ;

		protected System.Type EntityType = null;
		/// <summary>
		/// MemberOpts is true when the filter is reached through a parent's reference lead. In that
		/// case the sub-expression and negation entries are left out and the alternate list stays
		/// empty, so a nested filter offers only columns and further references.
		/// </summary>
		public UserGroupAdminRoleFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(UserGroupAdminRole);
			PredicateMap ValuePredicate ;
			// GroupID uses a string predicate but is tagged as a GUID column with a
			// uniqueidentifier database type.
			StringPredicate p1 = (new StringPredicate("dbo","UserGroupAdminRoles",typeof(UserGroupAdminRole), typeof(string),"GroupID", "GroupID", false,false));
			p1.xType_ = "GUID";
			p1.dbType_ = "UniqueIdentifier NOT NULL";
			p1.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "GroupID", "GroupID", p1);
			_options.Add(ValuePredicate);
			// Typed values are parsed with int.Parse, so non-numeric or out-of-range text throws
			// when parsed.
			NumericPredicate p2 = (new NumericPredicate("dbo","UserGroupAdminRoles",typeof(UserGroupAdminRole), typeof(int),"RoleID", "RoleID", false,false, new ValueParser(v => int.Parse(v))));
			p2.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "RoleID", "RoleID", p2);
			_options.Add(ValuePredicate);
			// CreateDate values are handled as UTC.
			DateTimePredicate p3 = (new DateTimePredicate("dbo","UserGroupAdminRoles",typeof(UserGroupAdminRole), typeof(DateTime),"CreateDate", "CreateDate", false,false, DateTimeKind.Utc));
			p3.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "CreateDate", "CreateDate", p3);
			_options.Add(ValuePredicate);
			NumericPredicate p4 = (new NumericPredicate("dbo","UserGroupAdminRoles",typeof(UserGroupAdminRole), typeof(int),"Permission", "Permission", false,false, new ValueParser(v => int.Parse(v))));
			p4.Parent_ = this;
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "Permission", "Permission", p4);
			_options.Add(ValuePredicate);
			// Reference leads carry no predicate; picking one is resolved through IsParentAccess
			// and GetFilter instead of a value comparison.
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "RoleRefDot", "RoleRef.");
			_options.Add(ValuePredicate);
			ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "UserGroupRefDot", "UserGroupRef.");
			_options.Add(ValuePredicate);
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "", "(");
				ValuePredicate.Description = "Sub-expression";
				_options.Add(ValuePredicate);
			}
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "", "!");
				ValuePredicate.Description = "Not";
				_options.Add(ValuePredicate);
			}
			// Options returns this list in place of _options when a unary operator is present; for
			// a top-level filter it holds only the sub-expression entry.
			_alterOptions = new List<PredicateMap>();
			if(!MemberOpts)
			{
				ValuePredicate = new PredicateMap("dbo","UserGroupAdminRoles", "", "(");
				ValuePredicate.Description = "Sub-expression";
				_alterOptions.Add(ValuePredicate);
			}
			MemberAccess = MemberOpts;
		}
		protected RoleFilter _RoleRef
		{
		    get
		    {
		        return __RoleRef ;
		    }
		    set
		    {
		        __RoleRef = value;
		    }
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

		/// <summary>
		/// Only EOF is copied; nested reference filters are not carried into the new node.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new UserGroupAdminRoleFilter(){EOF = EOF} ;
		}
		public override FilterExpr CreateNew(bool host)
		{
			return new UserGroupAdminRoleFilter(){IsHost = host, EOF = EOF} ;
		}
		public override List<PredicateMap> Options 
		{
			get
			{
				// A unary operator on a child, or on this node when it is not a group, limits the
				// next choices to the alternate list.
				if(childUop != null || (Uop != null && !IsGroup)) return _alterOptions ;
				return _options ;
			}
		}
		public override bool IsParentAccess(string Lead)
		{
			// These strings must match the lead options added in the constructor and the cases in
			// GetFilter.
			return Lead == "RoleRef." || Lead == "UserGroupRef."; 
		}

		/// <summary>
		/// Repeated calls with the same lead return the same nested filter, so every condition on
		/// that reference lands on one object; an unknown lead returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch(Lead)
			{
				case "RoleRef.":
				{
					if(_RoleRef == null)
					{
						// The nested filter is built with MemberOpts true and linked back through
						// OutterExpr so it knows its host node.
						_RoleRef = new RoleFilter(true);
						_RoleRef.OutterExpr = this ;
					}
					return _RoleRef ;
				}
				case "UserGroupRef.":
				{
					if(_UserGroupRef == null)
					{
						_UserGroupRef = new UserGroupFilter(true);
						_UserGroupRef.OutterExpr = this ;
					}
					return _UserGroupRef ;
				}
			}
			return null;
		}

		/// <summary>
		/// d is the entity expression and p an optional second expression; both are projected onto
		/// the same member before the nested filter builds its result. If both references exist,
		/// only RoleRef is translated.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr) 
		{
			string v_0 = "";
			Expression v_1;
			if (_RoleRef != null)
			{
				if(p != null)
					p = Expression.PropertyOrField(p, "RoleRef");
				v_1 = _RoleRef.Output(Expression.PropertyOrField(d, "RoleRef"), p, translatestr, out v_0);
				strexpr = translatestr?string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("RoleRef", null), v_0):""; 
				return v_1;
			}
			else if (_UserGroupRef != null)
			{
				if(p != null)
					p = Expression.PropertyOrField(p, "UserGroupRef");
				v_1 = _UserGroupRef.Output(Expression.PropertyOrField(d, "UserGroupRef"), p, translatestr, out v_0);
				strexpr = translatestr?string.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef", null), v_0):""; 
				return v_1;
			}
			else
				return base.ChainTrans(d, p, translatestr, out strexpr);
		}

		/// <summary>
		/// When an entity is passed and its parent reference is missing, the parent is loaded
		/// first, so the nested filter receives a Role or UserGroup object rather than null.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr) 
		{
			string v_0 = "";
			if (_RoleRef != null)
			{
				joins.UniqueRequired = false; 
				UserGroupAdminRoleRepoBase v_1 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupAdminRoleRepo();
				UserGroupAdminRole v_2 = entity as UserGroupAdminRole;
				if (v_2 != null)
				{
					if(v_2.RoleRef == null)
						v_2.RoleRef = v_1.LoadUpperRoleRef(cntx, v_2);
				}
			
				SetRefInfo v_3, v_4;
				// With no current reference the join hangs off the tree's roots; otherwise it is
				// nested under the current join. Looking up by MemberRef reuses an existing node,
				// so several conditions on RoleRef share one join, and the find-or-create step
				// keeps that tag unique for SingleOrDefault.
				if (joins.CurrentRef == null)
				{
					v_3 = joins.RefRoots.Where(d => d.MemberRef == "_RoleRef_").SingleOrDefault();
					if (v_3 == null)
					{
						v_3 = new SetRefInfo();
						v_3.JointSetPath_ = rspecs.mapSchema("dbo");
						v_3.JointSetName_ = "Roles";  
						// The join matches UserGroupAdminRoles.RoleID to Roles.ID, both in
						// whatever schema rspecs maps "dbo" to.
						v_3.JointKeys_ = new[] {"ID"};  
						v_3.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_3.CurrSetName_ = "UserGroupAdminRoles";  
						v_3.CurrKeys_ = new[] {"RoleID"};  
						v_3.MemberRef = "_RoleRef_";  
						joins.RefRoots.Add(v_3);
					}
				}
				else
				{
					v_3 = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_RoleRef_").SingleOrDefault();
					if (v_3 == null)
					{
						v_3 = new SetRefInfo();
						v_3.JointSetPath_ = rspecs.mapSchema("dbo");
						v_3.JointSetName_ = "Roles";  
						v_3.JointKeys_ = new[] {"ID"};  
						v_3.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_3.CurrSetName_ = "UserGroupAdminRoles";  
						v_3.CurrKeys_ = new[] {"RoleID"};  
						v_3.MemberRef = "_RoleRef_";  
						joins.CurrentRef.ChildRefs.Add(v_3);
						v_3.ParentRef = joins.CurrentRef;
					}
				}
				// The previous current reference is saved and restored after ToSql, so a later
				// sibling reference attaches to the same parent instead of under RoleRef.
				v_4 = joins.CurrentRef ;
				joins.CurrentRef = v_3;
				v_3.SetRef = (IJointSet)v_1;
				// Columns written by the nested filter are prefixed with this join's path.
				sqlexpr.CurrentPath = v_3.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_RoleRef.ToSql(cntx, rspecs, sqlexpr, joins, v_2 != null ? v_2.RoleRef : null, translatestr, out v_0);
				expr = translatestr?string.Format(MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("RoleRef"), v_0):""; 
				joins.CurrentRef = v_4;
			}
			else if (_UserGroupRef != null)
			{
				// This branch follows the same steps as RoleRef, joining
				// UserGroupAdminRoles.GroupID to UserGroups.ID under the tag "_UserGroupRef_".
				joins.UniqueRequired = false; 
				UserGroupAdminRoleRepoBase v_5 = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserGroupAdminRoleRepo();
				UserGroupAdminRole v_6 = entity as UserGroupAdminRole;
				if (v_6 != null)
				{
					if(v_6.UserGroupRef == null)
						v_6.UserGroupRef = v_5.LoadUpperUserGroupRef(cntx, v_6);
				}
			
				SetRefInfo v_7, v_8;
				if (joins.CurrentRef == null)
				{
					v_7 = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
					if (v_7 == null)
					{
						v_7 = new SetRefInfo();
						v_7.JointSetPath_ = rspecs.mapSchema("dbo");
						v_7.JointSetName_ = "UserGroups";  
						v_7.JointKeys_ = new[] {"ID"};  
						v_7.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_7.CurrSetName_ = "UserGroupAdminRoles";  
						v_7.CurrKeys_ = new[] {"GroupID"};  
						v_7.MemberRef = "_UserGroupRef_";  
						joins.RefRoots.Add(v_7);
					}
				}
				else
				{
					v_7 = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
					if (v_7 == null)
					{
						v_7 = new SetRefInfo();
						v_7.JointSetPath_ = rspecs.mapSchema("dbo");
						v_7.JointSetName_ = "UserGroups";  
						v_7.JointKeys_ = new[] {"ID"};  
						v_7.CurrSetPath_ = rspecs.mapSchema("dbo");
						v_7.CurrSetName_ = "UserGroupAdminRoles";  
						v_7.CurrKeys_ = new[] {"GroupID"};  
						v_7.MemberRef = "_UserGroupRef_";  
						joins.CurrentRef.ChildRefs.Add(v_7);
						v_7.ParentRef = joins.CurrentRef;
					}
				}
				v_8 = joins.CurrentRef ;
				joins.CurrentRef = v_7;
				v_7.SetRef = (IJointSet)v_5;
				sqlexpr.CurrentPath = v_7.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserGroupRef.ToSql(cntx, rspecs, sqlexpr, joins, v_6 != null ? v_6.UserGroupRef : null, translatestr, out v_0);
				expr = translatestr?string.Format(MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef"), v_0):""; 
				joins.CurrentRef = v_8;
			}
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
	
	
	#endregion
	
}
