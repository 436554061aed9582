/*
 * Builds the options a Communication filter offers and turns a filter that steps into a referenced
 * record into a LINQ expression or a SQL join. The constructor lists one predicate for each of the
 * ID, AddressInfo, Comment, ApplicationID, TypeID and UserID columns, three leads into the
 * Application, CommunicationType and User records, and, at the top level only, "(" and "!".
 * GetFilter creates one nested filter for each lead on first use and keeps it. ChainTrans and
 * SqlChainTrans check the three nested filters in a fixed order and hand off to the first one that
 * is set, falling back to the base class when none is. SqlChainTrans adds or reuses a join node in
 * the SetRefTree, makes it current for the nested ToSql, and then puts the previous node back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter node for Communication entities; the Application_Ref, CommunicationTypeRef and UserRef leads step into the referenced records.
	/// </summary>
	public class CommunicationFilter : FilterExpr
	{
		/// <summary>
		/// The full option list; the base field _alterOptions holds the reduced list that Options
		/// returns after a unary operator.
		/// </summary>
		private List<PredicateMap> _options;

		/// <summary>
		/// The parameterless form builds a top-level filter, with "(" and "!".
		/// </summary>
		public CommunicationFilter(): this(false)
		{
		}
		private Application_Filter __Application_Ref = null;
		private CommunicationTypeFilter __CommunicationTypeRef = null;
		private UserFilter __UserRef = null;
		/// <summary>
		/// Set to typeof(Communication) by the constructor.
		/// </summary>
		protected Type EntityType = null;

		/// <summary>
		/// MemberOpts is true when this filter is nested behind a member path of another filter;
		/// nested filters do not offer "(" or "!".
		/// </summary>
		public CommunicationFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(Communication);
			PredicateMap command;
			StringPredicate sp;
			NumericPredicate np;
			sp = new StringPredicate("dbo", "Communications", typeof(Communication), typeof(String), "ID", "ID", false, false);
			// GUID key columns are matched by a StringPredicate, with the GUID type recorded in
			// xType_ and dbType_.
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "ID", "ID", sp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "Communications", typeof(Communication), typeof(String), "AddressInfo", "AddressInfo", false, false);
			sp.xType_ = "String";
			sp.dbType_ = "NVarChar";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "AddressInfo", "AddressInfo", sp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "Communications", typeof(Communication), typeof(String), "Comment", "Comment", true, false);
			sp.xType_ = "String";
			sp.dbType_ = "NVarChar";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "Comment", "Comment", sp);
			_options.Add(command);
			sp = new StringPredicate("dbo", "Communications", typeof(Communication), typeof(String), "ApplicationID", "ApplicationID", false, false);
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "ApplicationID", "ApplicationID", sp);
			_options.Add(command);
			// TypeID is the only numeric option; its text is parsed with Int32.Parse, which throws
			// FormatException for non-numeric text and OverflowException for values outside the
			// Int32 range.
			np = new NumericPredicate("dbo", "Communications", typeof(Communication), typeof(Int32), "TypeID", "TypeID", false, false, new ValueParser(v => { return Int32.Parse(v); }));
			np.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "TypeID", "TypeID", np);
			_options.Add(command);
			sp = new StringPredicate("dbo", "Communications", typeof(Communication), typeof(String), "UserID", "UserID", false, false);
			sp.xType_ = "GUID";
			sp.dbType_ = "UniqueIdentifier NOT NULL";
			sp.Parent_ = this;
			command = new PredicateMap("dbo", "Communications", "UserID", "UserID", sp);
			_options.Add(command);
			// Options with a null predicate and a trailing "." are navigation leads resolved by GetFilter.
			command = new PredicateMap("dbo", "Communications", "Application_RefDot", "Application_Ref.", null);
			_options.Add(command);
			command = new PredicateMap("dbo", "Communications", "CommunicationTypeRefDot", "CommunicationTypeRef.", null);
			_options.Add(command);
			command = new PredicateMap("dbo", "Communications", "UserRefDot", "UserRef.", null);
			_options.Add(command);
			if (!MemberOpts)
			{
				// Nested filters, built with MemberOpts true, get no "(" option.
				command = new PredicateMap("dbo", "Communications", "", "(", null);
				command.Description = "Sub-expression";
				_options.Add(command);
			}

			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "Communications", "", "!", null);
				command.Description = "Not";
				_options.Add(command);
			}

			// Holds only "(", and only at the top level, so a nested filter's reduced list is
			// empty.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				command = new PredicateMap("dbo", "Communications", "", "(", null);
				command.Description = "Sub-expression";
				_alterOptions.Add(command);
			}

			MemberAccess = MemberOpts;
		}

		protected Application_Filter _Application_Ref
		{
			get { return __Application_Ref; }
			set { __Application_Ref = value; }
		}

		protected CommunicationTypeFilter _CommunicationTypeRef
		{
			get { return __CommunicationTypeRef; }
			set { __CommunicationTypeRef = value; }
		}

		protected UserFilter _UserRef
		{
			get { return __UserRef; }
			set { __UserRef = value; }
		}

		/// <summary>
		/// Copies only EOF; the new filter is top-level, with no nested filters, and IsHost keeps
		/// its default value.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new CommunicationFilter() { EOF = this.EOF };
		}

		public override FilterExpr CreateNew(bool host)
		{
			return new CommunicationFilter() { IsHost = host, EOF = this.EOF };
		}

		public override List<PredicateMap> Options
		{
			get
			{
				// && binds tighter than ||, so the reduced list applies when childUop is set, or
				// when Uop is set and this node is not a group.
				if (childUop != null || Uop != null && !IsGroup) return _alterOptions;
				else return _options;
			}
		}

		public override bool IsParentAccess(string Lead)
		{
			// The lead must match exactly, including the trailing dot.
			return Lead == "Application_Ref." || Lead == "CommunicationTypeRef." || Lead == "UserRef.";
		}

		/// <summary>
		/// The nested filter for a lead is created once, with MemberOpts true and OutterExpr
		/// pointing back here, and is then reused; an unknown lead returns null.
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
				case "CommunicationTypeRef.":
				if (_CommunicationTypeRef == null)
				{
					_CommunicationTypeRef = new CommunicationTypeFilter(true);
					_CommunicationTypeRef.OutterExpr = this;
				}
				return _CommunicationTypeRef;
				case "UserRef.":
				if (_UserRef == null)
				{
					_UserRef = new UserFilter(true);
					_UserRef.OutterExpr = this;
				}
				return _UserRef;
			}
			return null;
		}

		/// <summary>
		/// Only the first nested filter that is set is used, in the order Application_Ref,
		/// CommunicationTypeRef, UserRef; when none is set, the base class translates this filter's
		/// own predicates.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			string substr;
			Expression expr;
			if (_Application_Ref != null)
			{
				// When p is given, it steps into the same member as d, so both expressions stay on
				// the same path.
				if (p != null) p = Expression.PropertyOrField(p, "Application_Ref");
				expr = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out substr);
				// The readable text is built only when translatestr is true; otherwise strexpr is
				// empty.
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), substr) : "";
				return expr;
			}
			if (_CommunicationTypeRef != null)
			{
				if (p != null) p = Expression.PropertyOrField(p, "CommunicationTypeRef");
				expr = _CommunicationTypeRef.Output(Expression.PropertyOrField(d, "CommunicationTypeRef"), p, translatestr, out substr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("CommunicationTypeRef"), substr) : "";
				return expr;
			}
			if (_UserRef != null)
			{
				if (p != null) p = Expression.PropertyOrField(p, "UserRef");
				expr = _UserRef.Output(Expression.PropertyOrField(d, "UserRef"), p, translatestr, out substr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef"), substr) : "";
				return expr;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}

		/// <summary>
		/// The nested filters are checked in the same order as in ChainTrans, and only the first
		/// one that is set emits SQL.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if (_Application_Ref != null)
			{
				// Set to false once a filter joins a referenced record.
				joins.UniqueRequired = false;
				CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
				Communication st = entity as Communication;
				if (st != null)
				{
					// The Application is loaded only when not already attached, so the nested
					// ToSql gets the related object; with no Communication entity it gets null.
					if (st.Application_Ref == null) st.Application_Ref = repo.LoadUpperApplication_Ref(cntx, st);
				}

				SetRefInfo refInfo, refPoint;
				// With no current node the join hangs from the roots; otherwise it is a child of
				// the current node. An existing node with the same MemberRef is reused, so two
				// conditions on Application_Ref share one join of Communications.ApplicationID to
				// Applications.ID.
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Applications";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "ApplicationID" };
						refInfo.MemberRef = "_Application_Ref_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Applications";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "ApplicationID" };
						refInfo.MemberRef = "_Application_Ref_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				// The previous node is saved before this node becomes current for the nested
				// ToSql, and it is put back afterwards so later predicates join from the original
				// level.
				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				// The nested columns are prefixed with this node's reference path, joined by "_"
				// and followed by ".".
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.Application_Ref : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			// The same join steps as for Application_Ref, here joining Communications.TypeID to
			// CommunicationTypes.ID.
			if (_CommunicationTypeRef != null)
			{
				joins.UniqueRequired = false;
				CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
				Communication st = entity as Communication;
				if (st != null)
				{
					if (st.CommunicationTypeRef == null) st.CommunicationTypeRef = repo.LoadUpperCommunicationTypeRef(cntx, st);
				}

				SetRefInfo refInfo, refPoint;
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_CommunicationTypeRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "CommunicationTypes";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "TypeID" };
						refInfo.MemberRef = "_CommunicationTypeRef_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_CommunicationTypeRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "CommunicationTypes";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "TypeID" };
						refInfo.MemberRef = "_CommunicationTypeRef_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_CommunicationTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.CommunicationTypeRef : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("CommunicationTypeRef"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			// The same join steps again, joining Communications.UserID to Users.ID.
			if (_UserRef != null)
			{
				joins.UniqueRequired = false;
				CommunicationRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();
				Communication st = entity as Communication;
				if (st != null)
				{
					if (st.UserRef == null) st.UserRef = repo.LoadUpperUserRef(cntx, st);
				}

				SetRefInfo refInfo, refPoint;
				if (joins.CurrentRef == null)
				{
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "UserID" };
						refInfo.MemberRef = "_UserRef_";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if (refInfo == null)
					{
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Users";
						refInfo.JointKeys_ = new String[] { "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "Communications";
						refInfo.CurrKeys_ = new String[] { "UserID" };
						refInfo.MemberRef = "_UserRef_";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				refPoint = joins.CurrentRef;
				joins.CurrentRef = refInfo;
				refInfo.SetRef = repo;
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserRef.ToSql(cntx, rspecs, sqlexpr, joins, st != null ? st.UserRef : null, translatestr, out expr);
				expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef"), expr) : "";
				joins.CurrentRef = refPoint;
				return;
			}
			// Reached only when no nested filter is set.
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
