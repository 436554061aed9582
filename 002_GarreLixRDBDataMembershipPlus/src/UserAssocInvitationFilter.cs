/*
 * Describes which filter options a UserAssocInvitation query can use, and turns navigation into
 * the inviting or invited user into LINQ and SQL. The constructor fills _options with column
 * predicates carrying schema metadata, two navigation leads and, for a top-level filter, the "("
 * and "!" operators. Choosing a lead makes GetFilter create a nested member-mode UserFilter once
 * and link it back through OutterExpr. ChainTrans then emits a member access into that user.
 * SqlChainTrans registers a join from FromUserID or ToUserID to Users.ID in the SetRefTree and
 * runs the nested ToSql inside that join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter node for UserAssocInvitation entities; the User_FromUserID and User_ToUserID leads step into the inviting and invited users.
	/// </summary>
	public class UserAssocInvitationFilter : FilterExpr
	{
		/// <summary>
		/// _options is the full list; _alterOptions, set in the constructor, is the reduced list
		/// that Options returns while a Uop or childUop is pending.
		/// </summary>
		private List<PredicateMap> _options;

		/// <summary>
		/// The parameterless form builds a top-level filter (MemberOpts false), and both CreateNew
		/// overloads use it.
		/// </summary>
		public UserAssocInvitationFilter(): this(false)
		{
		}
		/// <summary>
		/// Nested filters for the two navigation leads; each stays null until GetFilter is asked
		/// for the matching lead.
		/// </summary>
		private UserFilter __User_FromUserID = null;
		private UserFilter __User_ToUserID = null;
		protected Type EntityType = null;

		/// <summary>
		/// MemberOpts is true when this filter is nested behind a member path of another filter;
		/// nested filters do not offer "(" or "!".
		/// </summary>
		public UserAssocInvitationFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(UserAssocInvitation);
			PredicateMap command;
			StringPredicate sp;
			DateTimePredicate dtp;
			// GUID key columns are offered as String-typed predicates, with xType_ and dbType_
			// recording the GUID column type. In this list the first flag is false only for the
			// NOT NULL GUID columns and the non-nullable CreateDate. The second flag is true only
			// for the Nullable<DateTime> column.
			sp = new StringPredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(String), "FromUserID", "FromUserID", false, false);
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "FromUserID", "FromUserID", sp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(String), "ToUserID", "ToUserID", false, false);
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "ToUserID", "ToUserID", sp);
			_options.Add(command);
			dtp = new DateTimePredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(DateTime), "CreateDate", "CreateDate", false, false, DateTimeKind.Utc);
			dtp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "CreateDate", "CreateDate", dtp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(String), "CurrentStatus", "CurrentStatus", true, false);
			sp.xType_ = "String";
			sp.dbType_ = "NVarChar";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "CurrentStatus", "CurrentStatus", sp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(String), "InvitationMessage", "InvitationMessage", true, false);
			sp.xType_ = "String";
			sp.dbType_ = "NVarChar";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "InvitationMessage", "InvitationMessage", sp);
			_options.Add(command);
			dtp = new DateTimePredicate("dbo", "UserAssocInvitations", typeof(UserAssocInvitation), typeof(Nullable<DateTime>), "LastStatusChange", "LastStatusChange", true, true, DateTimeKind.Utc);
			dtp.Parent_ = this;
			command = new PredicateMap("dbo", "UserAssocInvitations", "LastStatusChange", "LastStatusChange", dtp);
			_options.Add(command);
			// Options with a null predicate and a trailing "." are navigation leads resolved by GetFilter.
			command = new PredicateMap("dbo", "UserAssocInvitations", "User_FromUserIDDot", "User_FromUserID.", null);
			_options.Add(command);
			command = new PredicateMap("dbo", "UserAssocInvitations", "User_ToUserIDDot", "User_ToUserID.", null);
			_options.Add(command);
			// Only a top-level filter gets "(" and "!". A nested member filter (MemberOpts true)
			// gets neither, and its _alterOptions stays empty.
			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "UserAssocInvitations", "", "(", null);
				command.Description = "Sub-expression";
				_options.Add(command);
			}

			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "UserAssocInvitations", "", "!", null);
				command.Description = "Not";
				_options.Add(command);
			}

			// _alterOptions offers only "(", so a node in that state can only open a
			// sub-expression.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "UserAssocInvitations", "", "(", null);
				command.Description = "Sub-expression";
				_alterOptions.Add(command);
			}

			MemberAccess = MemberOpts;
		}

		protected UserFilter _User_FromUserID
		{
			get { return __User_FromUserID; }
			set { __User_FromUserID = value; }
		}

		protected UserFilter _User_ToUserID
		{
			get { return __User_ToUserID; }
			set { __User_ToUserID = value; }
		}

		public override IExpressionNode CreateNew()
		{
			return new UserAssocInvitationFilter() { EOF = this.EOF };
		}

		public override FilterExpr CreateNew(bool host)
		{
			return new UserAssocInvitationFilter() { IsHost = host, EOF = this.EOF };
		}

		public override List<PredicateMap> Options
		{
			get
			{
				// Because && binds tighter than ||, this reads childUop != null || (Uop != null &&
				// !IsGroup). A set childUop always switches to the reduced list; a set Uop does so
				// only when the node is not a group.
				if (childUop != null || Uop != null && !IsGroup) return _alterOptions;
				else return _options;
			}
		}

		/// <summary>
		/// Only the two navigation leads count as parent access; column names and operators return
		/// false.
		/// </summary>
		public override bool IsParentAccess(string Lead)
		{
			return Lead == "User_FromUserID." || Lead == "User_ToUserID.";
		}

		/// <summary>
		/// Each lead's nested filter is created once per instance and returned again on later
		/// calls, so later parsing keeps adding to the same nested node. Unknown leads give null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
				case "User_FromUserID.":
				if (_User_FromUserID == null)
				{
					// The nested UserFilter is built in member mode, so it offers no "(" or "!".
					// OutterExpr links it back to this invitation filter.
					_User_FromUserID = new UserFilter(true);
					_User_FromUserID.OutterExpr = this;
				}
				return _User_FromUserID;
				case "User_ToUserID.":
				if (_User_ToUserID == null)
				{
					_User_ToUserID = new UserFilter(true);
					_User_ToUserID.OutterExpr = this;
				}
				return _User_ToUserID;
			}
			return null;
		}

		/// <summary>
		/// d is the parameter-side expression and p an optional second expression; both step into
		/// the same member before the nested filter outputs its condition. The FromUserID filter is
		/// checked first, so when both nested filters exist only that one is translated. Without a
		/// nested filter the base translation is used.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			string substr;
			Expression expr;
			if (_User_FromUserID != null)
			{
				if (p != null) p = Expression.PropertyOrField(p, "User_FromUserID");
				expr = _User_FromUserID.Output(Expression.PropertyOrField(d, "User_FromUserID"), p, translatestr, out substr);
				// With translatestr false the readable text is empty. Otherwise the nested text is
				// wrapped in MemberAccessFmt together with the translated member name.
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromUserID"), substr) : "";
				return expr;
			}
			if (_User_ToUserID != null)
			{
				if (p != null) p = Expression.PropertyOrField(p, "User_ToUserID");
				expr = _User_ToUserID.Output(Expression.PropertyOrField(d, "User_ToUserID"), p, translatestr, out substr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToUserID"), substr) : "";
				return expr;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}

		/// <summary>
		/// Adds or reuses a join node for the navigation and points joins.CurrentRef at it while
		/// the nested filter writes SQL. Afterwards it restores the previous CurrentRef, so later
		/// siblings attach at the original level.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if (_User_FromUserID != null)
			{
				joins.UniqueRequired = false;
				UserAssocInvitationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssocInvitationRepo();
				UserAssocInvitation st = entity as UserAssocInvitation;
				if (st != null)
				{
					// When an entity is given, its inviting user is loaded through the repository
					// if not yet set, so the nested ToSql receives that user. With no entity it
					// receives null.
					if (st.User_FromUserID == null) st.User_FromUserID = repo.LoadUpperUser_FromUserID(cntx, st);
				}

				SetRefInfo refInfo, refPoint;
				// At the root (no CurrentRef) the join lives in RefRoots; otherwise it lives among
				// CurrentRef's ChildRefs. It is looked up by MemberRef and added only when absent,
				// so repeated use of the lead shares one join and SingleOrDefault finds at most
				// one.
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_User_FromUserID_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						// Join condition: Users.ID matched against
						// UserAssocInvitations.FromUserID, with both schema paths mapped through
						// rspecs.
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "UserAssocInvitations";
						refInfo.CurrKeys_ = new String[] { "FromUserID" };
						refInfo.MemberRef = "_User_FromUserID_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_FromUserID_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "UserAssocInvitations";
						refInfo.CurrKeys_ = new String[] { "FromUserID" };
						refInfo.MemberRef = "_User_FromUserID_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						// ParentRef links a nested join back to the join it hangs from.
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				// The nested filter's column references get this join's path, joined with "_",
				// plus a trailing dot as their prefix.
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_User_FromUserID.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.User_FromUserID : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromUserID"), expr) : "";
				// Restoring CurrentRef undoes the move made above; without it, the next navigation
				// would be nested under this join.
				joins.CurrentRef = refPoint;
				return;
			}
			if (_User_ToUserID != null)
			{
				joins.UniqueRequired = false;
				UserAssocInvitationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssocInvitationRepo();
				UserAssocInvitation st = entity as UserAssocInvitation;
				if (st != null)
				{
					// Same steps as above for the invited user, joining Users.ID to ToUserID.
					if (st.User_ToUserID == null) st.User_ToUserID = repo.LoadUpperUser_ToUserID(cntx, st);
				}

				SetRefInfo refInfo, refPoint;
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_User_ToUserID_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "UserAssocInvitations";
						refInfo.CurrKeys_ = new String[] { "ToUserID" };
						refInfo.MemberRef = "_User_ToUserID_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_ToUserID_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "UserAssocInvitations";
						refInfo.CurrKeys_ = new String[] { "ToUserID" };
						refInfo.MemberRef = "_User_ToUserID_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_User_ToUserID.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.User_ToUserID : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToUserID"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			// No nested filter exists, so the base class writes this node's SQL.
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
