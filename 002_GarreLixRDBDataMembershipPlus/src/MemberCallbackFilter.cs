/*
 * Builds a filter node for MemberCallback records in dbo.MemberCallbacks that can be turned into a
 * LINQ expression or a SQL query. The constructor registers one predicate per column, plus a
 * "UserAppMemberRef." entry that leads into a nested UserAppMemberFilter. GetFilter creates that
 * nested filter on first request. ChainTrans and SqlChainTrans use it if it exists and otherwise
 * fall back to the base class. Options switches between the full option list and a reduced one,
 * depending on the node's unary operator state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	#region GarreLix.RDB.Data.MembershipPlus.MemberCallbackFilter
public class MemberCallbackFilter: FilterExpr
{
	/// <summary>
	/// Full option list: column predicates, the navigation lead and, unless built for member
	/// access, the "(" and "!" entries.
	/// </summary>
	private List<PredicateMap> _options = null;
	public MemberCallbackFilter() : this(false)
	{
	}
	/// <summary>
	/// Stays null until GetFilter receives "UserAppMemberRef.". Whether it is null decides if the
	/// translation methods navigate or defer to the base class.
	/// </summary>
	UserAppMemberFilter __UserAppMemberRef = null;
	protected Type EntityType = null;
	/// <summary>
	/// With MemberOpts true the "(" and "!" entries are left out, giving 9 options instead of 11,
	/// and _alterOptions stays empty.
	/// </summary>
	public MemberCallbackFilter(bool MemberOpts) : base()
	{
		_options = new List<PredicateMap>();
		EntityType = typeof(MemberCallback);
		PredicateMap p;
		StringPredicate s;
		s = new StringPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(string), "ChannelID", "ChannelID", false, false);
		s.xType_ = "String";
		s.dbType_ = "VarChar";
		s.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "ChannelID", "ChannelID", s);
		_options.Add(p);
		s = new StringPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(string), "HubID", "HubID", false, false);
		s.xType_ = "String";
		s.dbType_ = "NVarChar";
		s.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "HubID", "HubID", s);
		_options.Add(p);
		s = new StringPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(string), "ApplicationID", "ApplicationID", false, false);
		s.xType_ = "GUID";
		s.dbType_ = "UniqueIdentifier NOT NULL";
		s.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "ApplicationID", "ApplicationID", s);
		_options.Add(p);
		s = new StringPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(string), "UserID", "UserID", false, false);
		s.xType_ = "GUID";
		s.dbType_ = "UniqueIdentifier NOT NULL";
		s.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "UserID", "UserID", s);
		_options.Add(p);
		BoolPredicate b;
		b = new BoolPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(bool), "IsDisconnected", "IsDisconnected", false, false);
		b.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "IsDisconnected", "IsDisconnected", b);
		_options.Add(p);
		DateTimePredicate dt;
		dt = new DateTimePredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(DateTime), "LastActiveDate", "LastActiveDate", false, false, DateTimeKind.Utc);
		dt.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "LastActiveDate", "LastActiveDate", dt);
		_options.Add(p);
		s = new StringPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(string), "ConnectionID", "ConnectionID", true, false);
		s.xType_ = "String";
		s.dbType_ = "NVarChar";
		s.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "ConnectionID", "ConnectionID", s);
		_options.Add(p);
		// SupervisorMode is the only column here typed bool?, and the only one passing true for
		// both trailing flags.
		b = new BoolPredicate("dbo", "MemberCallbacks", typeof(MemberCallback), typeof(bool?), "SupervisorMode", "SupervisorMode", true, true);
		b.Parent_ = this;
		p = new PredicateMap("dbo", "MemberCallbacks", "SupervisorMode", "SupervisorMode", b);
		_options.Add(p);
		// This entry has no predicate. Its "UserAppMemberRef." text is the lead that
		// IsParentAccess and GetFilter match.
		p = new PredicateMap("dbo", "MemberCallbacks", "UserAppMemberRefDot", "UserAppMemberRef.", null);
		_options.Add(p);
		if (!MemberOpts)
		{
			p = new PredicateMap("dbo", "MemberCallbacks", "", "(", null);
			p.Description = "Sub-expression";
			_options.Add(p);
		}
		if (!MemberOpts)
		{
			p = new PredicateMap("dbo", "MemberCallbacks", "", "!", null);
			p.Description = "Not";
			_options.Add(p);
		}
		// This reduced list is what Options returns while a unary operator applies.
		_alterOptions = new List<PredicateMap>();
		if (!MemberOpts)
		{
			p = new PredicateMap("dbo", "MemberCallbacks", "", "(", null);
			p.Description = "Sub-expression";
			_alterOptions.Add(p);
		}
		MemberAccess = MemberOpts;
	}
	protected UserAppMemberFilter _UserAppMemberRef
	{
		get
		{
			return __UserAppMemberRef;
		}
		set
		{
			__UserAppMemberRef = value;
		}
	}
	public override IExpressionNode CreateNew()
	{
		// Only EOF is copied. The new node uses the parameterless constructor, so it always has
		// MemberOpts false.
		FilterExpr expr = new MemberCallbackFilter();
		expr.EOF = EOF;
		return expr;
	}
	public override FilterExpr CreateNew(bool host)
	{
		MemberCallbackFilter expr = new MemberCallbackFilter();
		expr.IsHost = host;
		expr.EOF = EOF;
		return expr;
	}
	public override List<PredicateMap> Options
	{
		get
		{
			// Uses the reduced list when a child unary operator exists, or when this node has one
			// and is not a group.
			if (childUop != null || (Uop != null && !IsGroup))
				return _alterOptions;
			return _options;
		}
	}
	public override bool IsParentAccess(string Lead)
	{
		return (Lead == "UserAppMemberRef.");
	}
	public override IExpressionNode GetFilter(string Lead)
	{
		switch (Lead)
		{
		case "UserAppMemberRef.":
			// Created once and reused on later calls. OutterExpr links the nested filter back to
			// this node.
			if (_UserAppMemberRef == null)
			{
				_UserAppMemberRef = new UserAppMemberFilter(true);
				_UserAppMemberRef.OutterExpr = this;
			}
			return _UserAppMemberRef;
		}
		// Any other lead has no nested filter.
		return null;
	}
	public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
	{
		if (_UserAppMemberRef != null)
		{
			// p is stepped into UserAppMemberRef along with d, so both expressions refer to the
			// related member.
			if (p != null)
				p = Expression.PropertyOrField(p, "UserAppMemberRef");
			string strUserAppMemberRef;
			Expression membUserAppMemberRef = _UserAppMemberRef.Output(Expression.PropertyOrField(d, "UserAppMemberRef"), p, translatestr, out strUserAppMemberRef);
			// The readable text is built only when translatestr is set; otherwise it is empty.
			strexpr = translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMemberRef", null), strUserAppMemberRef) : "";
			return membUserAppMemberRef;
		}
		return base.ChainTrans(d, p, translatestr, out strexpr);
	}
	public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
	{
		if (_UserAppMemberRef != null)
		{
			// Clears the join tree's uniqueness requirement before this join is added.
			joins.UniqueRequired = false;
			MemberCallbackRepoBase memberCallbackRepoBase = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberCallbackRepo();
			MemberCallback _filter_ = entity as MemberCallback;
			// If the entity has no related UserAppMember loaded, it is loaded from the repository
			// so the nested filter has a value to work against.
			if (_filter_ != null)
			{
				if (_filter_.UserAppMemberRef == null)
					_filter_.UserAppMemberRef = memberCallbackRepoBase.LoadUpperUserAppMemberRef(cntx, _filter_);
			}
			SetRefInfo setRef;
			// With no current reference the join attaches to the tree's roots, otherwise under the
			// current reference. An existing entry tagged "_UserAppMemberRef_" is reused, so
			// repeated navigation yields a single join. SingleOrDefault throws if two such entries
			// exist.
			if (joins.CurrentRef == null)
			{
				setRef = joins.RefRoots.Where(d => (d.MemberRef == "_UserAppMemberRef_")).SingleOrDefault();
				if (setRef == null)
				{
					setRef = new SetRefInfo();
					setRef.JointSetPath_ = rspecs.mapSchema("dbo");
					setRef.JointSetName_ = "UserAppMembers";
					// Both sides join on the composite key ApplicationID plus UserID, in the same
					// order.
					setRef.JointKeys_ = new string[] { "ApplicationID", "UserID" };
					setRef.CurrSetPath_ = rspecs.mapSchema("dbo");
					setRef.CurrSetName_ = "MemberCallbacks";
					setRef.CurrKeys_ = new string[] { "ApplicationID", "UserID" };
					setRef.MemberRef = "_UserAppMemberRef_";
					joins.RefRoots.Add(setRef);
				}
			}
			else
			{
				setRef = joins.CurrentRef.ChildRefs.Where(d => (d.MemberRef == "_UserAppMemberRef_")).SingleOrDefault();
				if (setRef == null)
				{
					setRef = new SetRefInfo();
					setRef.JointSetPath_ = rspecs.mapSchema("dbo");
					setRef.JointSetName_ = "UserAppMembers";
					setRef.JointKeys_ = new string[] { "ApplicationID", "UserID" };
					setRef.CurrSetPath_ = rspecs.mapSchema("dbo");
					setRef.CurrSetName_ = "MemberCallbacks";
					setRef.CurrKeys_ = new string[] { "ApplicationID", "UserID" };
					setRef.MemberRef = "_UserAppMemberRef_";
					joins.CurrentRef.ChildRefs.Add(setRef);
					setRef.ParentRef = joins.CurrentRef;
				}
			}
			// The current reference is saved and replaced so the nested ToSql resolves its columns
			// under this join. It is restored afterwards so later siblings attach at the original
			// level.
			SetRefInfo oldRef = joins.CurrentRef;
			joins.CurrentRef = setRef;
			setRef.SetRef = memberCallbackRepoBase;
			// The column path prefix comes from the reference chain joined by "_", followed by a
			// dot.
			sqlexpr.CurrentPath = setRef.GetRefPath("_") + ".";
			sqlexpr.PathAppended = true;
			string strUserAppMemberRef;
			// Passes the loaded related entity, or null when no MemberCallback entity was given.
			_UserAppMemberRef.ToSql(cntx, rspecs, sqlexpr, joins, _filter_ != null ? _filter_.UserAppMemberRef : null, translatestr, out strUserAppMemberRef);
			expr = translatestr ? string.Format(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAppMemberRef", null), strUserAppMemberRef) : "";
			joins.CurrentRef = oldRef;
		}
		else
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
	}
}
	#endregion
}
