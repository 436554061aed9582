/*
 * Builds a query-filter node for UsersInRole rows. The constructor lists a predicate for each
 * column, plus lead entries that step into nested filters for the related Role and User records.
 * GetFilter creates a nested RoleFilter or UserFilter on first request for its lead and links it
 * back through OutterExpr. ChainTrans turns the first nested filter found into a LINQ expression
 * over the matching navigation property. SqlChainTrans finds or adds a join entry in the
 * SetRefTree and hands SQL generation to that nested filter. When no nested filter exists, both
 * methods defer to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public class UsersInRoleFilter : FilterExpr
	{
		/// <summary>
		/// Options returns this list unless a unary operator is in effect, in which case it returns
		/// _alterOptions.
		/// </summary>
		private List<PredicateMap> _options;
		public UsersInRoleFilter()
			: this(false)
		{
		}
		/// <summary>
		/// Nested filters, null until GetFilter is first called with their lead. ChainTrans and
		/// SqlChainTrans check which one is set to choose a branch.
		/// </summary>
		private RoleFilter __RoleRef = null;
		private UserFilter __User_UserID = null;
		private UserFilter __User_AdminID = null;
		protected Type EntityType = null;
		/// <summary>
		/// MemberOpts is true when the filter hangs under a parent's member access, as GetFilter
		/// does for its nested filters. In that case the sub-expression and Not entries are left
		/// out and MemberAccess is set.
		/// </summary>
		public UsersInRoleFilter(bool MemberOpts)
		{
			this._options = new List<PredicateMap>();
			EntityType = typeof(UsersInRole);
			PredicateMap pmap;
			// The lambda converts the typed text to the column's Int32 with int.Parse, so
			// non-numeric input throws FormatException there.
			NumericPredicate npred = new NumericPredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(Int32), "RoleID", "RoleID", false, false, (string v) => { return int.Parse(v); }
				);
			npred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "RoleID", "RoleID", npred);
			_options.Add(pmap);
			StringPredicate spred = new StringPredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(String), "UserID", "UserID", false, false);
			// UserID is handled as a string predicate but tagged with a GUID type and a non-null
			// uniqueidentifier database type.
			spred.xType_ = "GUID";
			spred.dbType_ = "UniqueIdentifier NOT NULL";
			spred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "UserID", "UserID", spred);
			_options.Add(pmap);
			DateTimePredicate dpred = new DateTimePredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(DateTime), "AssignDate", "AssignDate", false, false, DateTimeKind.Utc);
			dpred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "AssignDate", "AssignDate", dpred);
			_options.Add(pmap);
			npred = new NumericPredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(Int32), "SubPriority", "SubPriority", false, false, (string v) => { return int.Parse(v); }
				);
			npred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "SubPriority", "SubPriority", npred);
			_options.Add(pmap);
			// LastModified is typed DateTime?, unlike AssignDate, and both use DateTimeKind.Utc.
			dpred = new DateTimePredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(DateTime?), "LastModified", "LastModified", true, true, DateTimeKind.Utc);
			dpred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "LastModified", "LastModified", dpred);
			_options.Add(pmap);
			spred = new StringPredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(String), "AdminID", "AdminID", true, false);
			spred.xType_ = "GUID";
			// AdminID carries the nullable database type, matching the null check in ChainTrans
			// and SqlChainTrans.
			spred.dbType_ = "UniqueIdentifier NULL";
			spred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "AdminID", "AdminID", spred);
			_options.Add(pmap);
			// These three entries have no predicate; their dotted leads are the values
			// IsParentAccess accepts and GetFilter switches on, so all three places must stay in
			// step.
			pmap = new PredicateMap("dbo", "UsersInRoles", "RoleRefDot", "RoleRef.", null);
			_options.Add(pmap);
			pmap = new PredicateMap("dbo", "UsersInRoles", "User_UserIDDot", "User_UserID.", null);
			_options.Add(pmap);
			pmap = new PredicateMap("dbo", "UsersInRoles", "User_AdminIDDot", "User_AdminID.", null);
			_options.Add(pmap);
			// Object predicate on the related admin User, tied to the AdminID key column on both
			// sides.
			ObjectPredicate opred = new ObjectPredicate("dbo", "UsersInRoles", typeof(UsersInRole), typeof(User), "User_AdminID", "User_AdminID", "AdminID", "AdminID", true, false);
			opred.Parent_ = this;
			pmap = new PredicateMap("dbo", "UsersInRoles", "User_AdminID", "User_AdminID", opred);
			_options.Add(pmap);


			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "UsersInRoles", "", "(", null);
				pmap.Description = "Sub-expression";
				_options.Add(pmap);
			}
			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "UsersInRoles", "", "!", null);
				pmap.Description = "Not";
				_options.Add(pmap);
			}
			// The alternate list holds at most the sub-expression entry, and is empty when
			// MemberOpts is true.
			this._alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "UsersInRoles", "", "(", null);
				pmap.Description = "Sub-expression";
				_alterOptions.Add(pmap);
			}
			MemberAccess = MemberOpts;
		}
		protected RoleFilter _RoleRef
		{
			get { return __RoleRef; }
			set { __RoleRef = value; }
		}
		protected UserFilter _User_UserID
		{
			get { return __User_UserID; }
			set { __User_UserID = value; }
		}
		protected UserFilter _User_AdminID
		{
			get { return __User_AdminID; }
			set { __User_AdminID = value; }
		}
		/// <summary>
		/// Only EOF is copied, so nested filters and options chosen on this instance do not carry
		/// over to the new node.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new UsersInRoleFilter() { EOF = this.EOF };
		}
		public override FilterExpr CreateNew(bool host)
		{
			return new UsersInRoleFilter() { IsHost = host, EOF = this.EOF };
		}
		public override List<PredicateMap> Options
		{
			get
			{
				// && binds tighter than ||, so this reads childUop != null || (Uop != null &&
				// !IsGroup).
				if (this.childUop != null || this.Uop != null && !IsGroup)
					return _alterOptions;
				else
					return _options;
			}
		}
		public override bool IsParentAccess(string Lead)
		{
			return (Lead == "RoleRef.") || (Lead == "User_UserID.") || (Lead == "User_AdminID.");
		}
		/// <summary>
		/// Returns the same nested filter on repeated calls with one lead; any lead other than the
		/// three listed yields null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
				case "RoleRef.":
					if (this._RoleRef == null)
					{
						this._RoleRef = new RoleFilter(true);
						this._RoleRef.OutterExpr = this;
					}
					return this._RoleRef;
				case "User_UserID.":
					if (this._User_UserID == null)
					{
						this._User_UserID = new UserFilter(true);
						this._User_UserID.OutterExpr = this;
					}
					return this._User_UserID;
				case "User_AdminID.":
					if (this._User_AdminID == null)
					{
						this._User_AdminID = new UserFilter(true);
						this._User_AdminID.OutterExpr = this;
					}
					return this._User_AdminID;
			}
			return null;
		}
		/// <summary>
		/// d is the expression for the current entity and p an optional parallel expression. Both
		/// descend to the same navigation property before the nested filter's Output is called.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			Expression texpr;
			// Only the first nested filter found is translated, in the order RoleRef, User_UserID,
			// User_AdminID; the others are ignored in this call.
			if (this._RoleRef != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "RoleRef");
				texpr = this._RoleRef.Output(Expression.PropertyOrField(d, "RoleRef"), p, translatestr, out strexpr);
				// The readable text wraps the nested filter's text with the translated member name
				// via MemberAccessFmt, and is empty when translatestr is false.
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("RoleRef", null), strexpr) : "";
				return texpr;
			}
			if (this._User_UserID != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "User_UserID");
				texpr = this._User_UserID.Output(Expression.PropertyOrField(d, "User_UserID"), p, translatestr, out strexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_UserID", null), strexpr) : "";
				return texpr;
			}
			if (this._User_AdminID != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "User_AdminID");
				// User_AdminID may be null because AdminID is nullable. AndAlso short-circuits, so
				// the nested test runs only on rows that have an admin user.
				BinaryExpression nexpr = Expression.NotEqual(Expression.PropertyOrField(d, "User_AdminID"), Expression.Constant(null));
				Expression rrexpr = this._User_AdminID.Output(Expression.PropertyOrField(d, "User_AdminID"), p, translatestr, out strexpr);
				BinaryExpression sumexpr = Expression.AndAlso(nexpr, rrexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_AdminID", null), strexpr) : "";
				return sumexpr;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		/// <summary>
		/// Mirrors ChainTrans for SQL. It places a join for the chosen navigation in the join tree,
		/// descends into it while the nested filter writes its SQL, and then restores the tree's
		/// current position.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr,
			SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if (this._RoleRef != null)
			{
				// The flag is cleared each time one of the navigation joins is used.
				joins.UniqueRequired = false;
				UsersInRoleRepoBase usersinroleRepoBase = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
				UsersInRole usersinroleEntity = entity as UsersInRole;
				// When an entity instance is supplied, its related Role is loaded through the
				// repository if not yet present, so the nested filter gets a real object instead
				// of null.
				if (usersinroleEntity != null)
				{
					if (usersinroleEntity.RoleRef == null)
						usersinroleEntity.RoleRef = usersinroleRepoBase.LoadUpperRoleRef(cntx, usersinroleEntity);
				}
				SetRefInfo jref;
				// With no current join the entry goes under the roots, otherwise under the current
				// join's children. The lookup by MemberRef makes repeated uses share one entry
				// instead of adding a duplicate.
				if (joins.CurrentRef == null)
				{
					jref = joins.RefRoots.Where((SetRefInfo d) => d.MemberRef == "_RoleRef_").SingleOrDefault();
					if (jref == null)
					{
						// Describes the join Roles.ID = UsersInRoles.RoleID, with both schema
						// names passed through rspecs.mapSchema.
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Roles";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "RoleID" };
						jref.MemberRef = "_RoleRef_";
						joins.RefRoots.Add(jref);
					}
				}
				else
				{
					jref = joins.CurrentRef.ChildRefs.Where((SetRefInfo d) => d.MemberRef == "_RoleRef_").SingleOrDefault();
					if (jref == null)
					{
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Roles";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "RoleID" };
						jref.MemberRef = "_RoleRef_";
						joins.CurrentRef.ChildRefs.Add(jref);
						jref.ParentRef = joins.CurrentRef;
					}
				}
				// The previous current join is saved so it can be restored after the nested ToSql.
				// Any joins the nested filter adds land under jref, and later siblings are not
				// nested under this branch.
				SetRefInfo pref = joins.CurrentRef;
				joins.CurrentRef = jref;
				jref.SetRef = usersinroleRepoBase;
				// Column references emitted by the nested filter are prefixed with this join's
				// path joined by "_" plus a trailing dot.
				sqlexpr.CurrentPath = jref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				string sexpr;
				_RoleRef.ToSql(cntx, rspecs, sqlexpr, joins, usersinroleEntity != null ? usersinroleEntity.RoleRef : null, translatestr, out sexpr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("RoleRef", null), sexpr) : "";
				joins.CurrentRef = pref;
			}
			else if (this._User_UserID != null)
			{
				joins.UniqueRequired = false;
				// Same steps as the RoleRef branch, with the join Users.ID = UsersInRoles.UserID
				// under the member key _User_UserID_.
				UsersInRoleRepoBase usersinroleRepoBase = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
				UsersInRole usersinroleEntity = entity as UsersInRole;
				if (usersinroleEntity != null)
				{
					if (usersinroleEntity.User_UserID == null)
						usersinroleEntity.User_UserID = usersinroleRepoBase.LoadUpperUser_UserID(cntx, usersinroleEntity);
				}
				SetRefInfo jref;
				if (joins.CurrentRef == null)
				{
					jref = joins.RefRoots.Where((SetRefInfo d) => d.MemberRef == "_User_UserID_").SingleOrDefault();
					if (jref == null)
					{
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Users";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "UserID" };
						jref.MemberRef = "_User_UserID_";
						joins.RefRoots.Add(jref);
					}
				}
				else
				{
					jref = joins.CurrentRef.ChildRefs.Where((SetRefInfo d) => d.MemberRef == "_User_UserID_").SingleOrDefault();
					if (jref == null)
					{
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Users";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "UserID" };
						jref.MemberRef = "_User_UserID_";
						joins.CurrentRef.ChildRefs.Add(jref);
						jref.ParentRef = joins.CurrentRef;
					}
				}
				SetRefInfo pref = joins.CurrentRef;
				joins.CurrentRef = jref;
				jref.SetRef = usersinroleRepoBase;
				sqlexpr.CurrentPath = jref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				string sexpr;
				_User_UserID.ToSql(cntx, rspecs, sqlexpr, joins, usersinroleEntity != null ? usersinroleEntity.User_UserID : null, translatestr, out sexpr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_UserID", null), sexpr) : "";
				joins.CurrentRef = pref;
			}
			else if (this._User_AdminID != null)
			{
				joins.UniqueRequired = false;
				// Same steps again for the admin user, with the join Users.ID =
				// UsersInRoles.AdminID under _User_AdminID_.
				UsersInRoleRepoBase usersinroleRepoBase = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersInRoleRepo();
				UsersInRole usersinroleEntity = entity as UsersInRole;
				if (usersinroleEntity != null)
				{
					// Loading is skipped when AdminID is null, since such a row has no admin user
					// to fetch.
					if (usersinroleEntity.AdminID != null && usersinroleEntity.User_AdminID == null)
						usersinroleEntity.User_AdminID = usersinroleRepoBase.LoadUpperUser_AdminID(cntx, usersinroleEntity);
				}
				SetRefInfo jref;
				if (joins.CurrentRef == null)
				{
					jref = joins.RefRoots.Where((SetRefInfo d) => d.MemberRef == "_User_AdminID_").SingleOrDefault();
					if (jref == null)
					{
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Users";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "AdminID" };
						jref.MemberRef = "_User_AdminID_";
						joins.RefRoots.Add(jref);
					}
				}
				else
				{
					jref = joins.CurrentRef.ChildRefs.Where((SetRefInfo d) => d.MemberRef == "_User_AdminID_").SingleOrDefault();
					if (jref == null)
					{
						jref = new SetRefInfo();
						jref.JointSetPath_ = rspecs.mapSchema("dbo");
						jref.JointSetName_ = "Users";
						jref.JointKeys_ = new String[] { "ID" };
						jref.CurrSetPath_ = rspecs.mapSchema("dbo");
						jref.CurrSetName_ = "UsersInRoles";
						jref.CurrKeys_ = new String[] { "AdminID" };
						jref.MemberRef = "_User_AdminID_";
						joins.CurrentRef.ChildRefs.Add(jref);
						jref.ParentRef = joins.CurrentRef;
					}
				}
				SetRefInfo pref = joins.CurrentRef;
				joins.CurrentRef = jref;
				jref.SetRef = usersinroleRepoBase;
				sqlexpr.CurrentPath = jref.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				string sexpr;
				_User_AdminID.ToSql(cntx, rspecs, sqlexpr, joins, usersinroleEntity != null ? usersinroleEntity.User_AdminID : null, translatestr, out sexpr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_AdminID", null), sexpr) : "";
				// Restoring the saved join keeps the tree's position as it was on entry for
				// whatever the caller translates next.
				joins.CurrentRef = pref;
			}
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
