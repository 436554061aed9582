/*
 * Builds a query-filter node for UsersRoleHistory records. The constructor registers one predicate
 * per scalar column, navigation entries for the related role and two related users, and, unless
 * built for member access, sub-expression and negation entries. GetFilter creates a child filter
 * on demand for a navigation lead and links it back through OutterExpr. ChainTrans turns the first
 * non-null child into a LINQ member access. SqlChainTrans finds or adds a join node in the
 * SetRefTree, makes it current while the child emits SQL, then restores the previous current join;
 * with no child set, both fall through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Xml.XPath;



using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using System.Collections.Concurrent;

namespace GarreLix.RDB.Data.MembershipPlus {
public class UsersRoleHistoryFilter: FilterExpr
{
	/// <summary>
	/// Choices offered while an expression is being built; Options returns _alterOptions instead
	/// when a unary operator is pending outside a group.
	/// </summary>
	private List<PredicateMap> _options;

	/// <summary>
	/// The parameterless form builds the top-level variant, so the "(" and "!" entries are
	/// included.
	/// </summary>
	public UsersRoleHistoryFilter(): this(false) {}

	/// <summary>
	/// Navigation child filters stay null until GetFilter requests them; whichever is non-null,
	/// checked in the order RoleRef, User_UserID, User_OperatorID, decides the path ChainTrans and
	/// SqlChainTrans take.
	/// </summary>
	private RoleFilter __RoleRef = null;
	private UserFilter __User_UserID = null;
	private UserFilter __User_OperatorID = null;

	protected Type EntityType = null;

/// <summary>
/// When MemberOpts is true, as it is for the children GetFilter creates, the "(" and "!" entries
/// are left out and MemberAccess records the flag.
/// </summary>
public UsersRoleHistoryFilter(bool MemberOpts)
	{
		_options = new List<PredicateMap>();
		EntityType = typeof(UsersRoleHistory);



	// Entered text for integer columns goes through int.Parse, so non-numeric input raises
	// FormatException; a new parser is created before each numeric predicate.
	var _dnv = new ValueParser( (v)=>{ return int.Parse(v); });

	PredicateMap map = null;

	var predicate0 = new NumericPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(int), "ID", "ID", false, false, _dnv);
	predicate0.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"ID", @"ID", predicate0);
	_options.Add(map);


	// ChangeDate values are handled with DateTimeKind.Utc.
	var predicate1 = new DateTimePredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(DateTime), "ChangeDate", "ChangeDate", false, false, DateTimeKind.Utc);
	predicate1.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"ChangeDate", @"ChangeDate", predicate1);
	_options.Add(map);

	// Operation is limited to the three listed values; ValueFilter carries a separate string
	// predicate for the value itself, typed String in code and NChar in the database.
	var predicate2 = new DiscreteValuePredicate<string>(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(string), "Operation", "Operation", false, false, new string[] {"Added", "Modified", "Deleted"}, true);
		predicate2.ValueFilter = new StringPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(string), "Operation", "Operation", false, false);
		((predicate2.ValueFilter as StringPredicate) as StringPredicate).xType_ = "String";
		((predicate2.ValueFilter as StringPredicate) as StringPredicate).dbType_ = "NChar";
	predicate2.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"Operation", @"Operation", predicate2);
	_options.Add(map);

	_dnv = new ValueParser( (v)=>{ return int.Parse(v); });


	var predicate3 = new NumericPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(int), "SubPriority", "SubPriority", false, false, _dnv);
	predicate3.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"SubPriority", @"SubPriority", predicate3);
	_options.Add(map);

	// OperatorID is filtered as text but tagged as a GUID backed by a UniqueIdentifier column;
	// UserID below is set up the same way.
	var predicate4 = new StringPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(string), "OperatorID", "OperatorID", false, false);
		predicate4.xType_ = "GUID";
		predicate4.dbType_ = "UniqueIdentifier NOT NULL";
	predicate4.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"OperatorID", @"OperatorID", predicate4);
	_options.Add(map);

	_dnv = new ValueParser( (v)=>{ return int.Parse(v); });


	var predicate5 = new NumericPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(int), "RoleID", "RoleID", false, false, _dnv);
	predicate5.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"RoleID", @"RoleID", predicate5);
	_options.Add(map);

	var predicate6 = new StringPredicate(@"dbo", @"UsersRoleHistories", typeof(UsersRoleHistory), typeof(string), "UserID", "UserID", false, false);
		predicate6.xType_ = "GUID";
		predicate6.dbType_ = "UniqueIdentifier NOT NULL";
	predicate6.Parent_ = this;
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"UserID", @"UserID", predicate6);
	_options.Add(map);

	// Navigation entries carry no predicate; their dotted lead, such as "RoleRef.", is the key
	// IsParentAccess recognises and GetFilter resolves.
	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"RoleRefDot", @"RoleRef.", null);
	_options.Add(map);

	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"User_UserIDDot", @"User_UserID.", null);
	_options.Add(map);

	map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"User_OperatorIDDot", @"User_OperatorID.", null);
	_options.Add(map);

	if(!MemberOpts)
	{
		// Offers an opening parenthesis to start a nested sub-expression at top level only.
		map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"", @"(", null);
		map.Description = "Sub-expression";
		_options.Add(map);

	}

	if(!MemberOpts)
	{
		map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"", @"!", null);
		map.Description = "Not";
		_options.Add(map);

	}
		// Holds just the "(" entry for the top-level variant and stays empty for the member-access
		// variant.
		_alterOptions = new List<PredicateMap>();

	if(!MemberOpts)
	{
		map = new PredicateMap(@"dbo", @"UsersRoleHistories", @"", @"(", null);
		map.Description = "Sub-expression";
		_alterOptions.Add(map);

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
	protected UserFilter _User_OperatorID
	{
	get { return __User_OperatorID; }
	set { __User_OperatorID = value; }
	}

	/// <summary>
	/// Copies EOF only; the new node is always the top-level variant and starts with no child
	/// filters.
	/// </summary>
	public override IExpressionNode CreateNew() { return new UsersRoleHistoryFilter() { EOF = this.EOF }; }
	public override FilterExpr CreateNew(bool host) { return new UsersRoleHistoryFilter() { IsHost = host, EOF = this.EOF }; }

	public override List<PredicateMap> Options
	{
		// childUop set, or Uop set on a node that is not a group, selects the reduced list;
		// otherwise the full column list applies.
		get { return childUop != null || (Uop != null && !IsGroup) ? _alterOptions : _options; }
	}

	/// <summary>
	/// Returns true only for the three navigation leads, each spelled with its trailing dot.
	/// </summary>
	public override bool IsParentAccess(string Lead)
	{
		switch(Lead)
		{
		case "RoleRef."                                     :
		case "User_UserID."                                 :
		case "User_OperatorID."                             :
		return true;
		}
		return false;
	}

	/// <summary>
	/// Caches each child, so repeated calls with the same lead return the same instance; an unknown
	/// lead yields null.
	/// </summary>
	public override IExpressionNode GetFilter(string Lead)
	{
		switch(Lead)
		{
		case "RoleRef."                                     :
		if(_RoleRef == null)
		{
			_RoleRef = new RoleFilter(true);
			_RoleRef.OutterExpr = this;
		}
		return _RoleRef;
		case "User_UserID."                                 :
		if(_User_UserID == null)
		{
			_User_UserID = new UserFilter(true);
			_User_UserID.OutterExpr = this;
		}
		return _User_UserID;
		case "User_OperatorID."                             :
		if(_User_OperatorID == null)
		{
			_User_OperatorID = new UserFilter(true);
			_User_OperatorID.OutterExpr = this;
		}
		return _User_OperatorID;
		}
		return null;
	}
	/// <summary>
	/// d and, when given, p are each advanced to the navigation member before the child builds its
	/// expression; strexpr is wrapped in MemberAccessFmt with the translated member name, or set to
	/// an empty string when translatestr is false.
	/// </summary>
	public override System.Linq.Expressions.Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
	{
	if(_RoleRef != null)
	{
	if(p != null) p = Expression.PropertyOrField(p, "RoleRef");
	var res=_RoleRef.Output(Expression.PropertyOrField(d, "RoleRef"), p, translatestr, out strexpr);

	strexpr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("RoleRef"), strexpr) : "";

	return res;
	}
	if(_User_UserID != null)
	{
	if(p != null) p = Expression.PropertyOrField(p, "User_UserID");
	var res=_User_UserID.Output(Expression.PropertyOrField(d, "User_UserID"), p, translatestr, out strexpr);

	strexpr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("User_UserID"), strexpr) : "";

	return res;
	}
	if(_User_OperatorID != null)
	{
	if(p != null) p = Expression.PropertyOrField(p, "User_OperatorID");
	var res=_User_OperatorID.Output(Expression.PropertyOrField(d, "User_OperatorID"), p, translatestr, out strexpr);

	strexpr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("User_OperatorID"), strexpr) : "";

	return res;
	}
	return base.ChainTrans(d, p, translatestr, out strexpr);
	}
	/// <summary>
	/// Handles at most one navigation per call, in the order RoleRef, User_UserID, User_OperatorID,
	/// and otherwise defers to the base translation.
	/// </summary>
	public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
	{
	if(_RoleRef != null)
	{
	joins.UniqueRequired = false;
	var uprepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();

	// When an entity is supplied and its role is not loaded yet, it is loaded through the
	// repository so the child ToSql receives a populated object instead of null.
	UsersRoleHistory o  = entity as UsersRoleHistory;
	if(o != null)
	{
	if(o.RoleRef == null) o.RoleRef = uprepo.LoadUpperRoleRef(cntx, o);
	}

	SetRefInfo join;
	// With no current join the reference is a root; otherwise it nests under the current join, and
	// matching on MemberRef reuses an existing node so the same path yields one join.
	if(joins.CurrentRef == null)
	{
		join = joins.RefRoots.Where(d => d.MemberRef == "_RoleRef_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Roles";
			// Join condition: Roles.ID equals UsersRoleHistories.RoleID, both schemas mapped
			// through rspecs.
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "RoleID" };
			join.MemberRef = "_RoleRef_";
			joins.RefRoots.Add(join);
		}
	}
	else
	{
	join = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_RoleRef_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Roles";
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "RoleID" };
			join.MemberRef = "_RoleRef_";
			joins.CurrentRef.ChildRefs.Add(join);
			join.ParentRef = joins.CurrentRef;
		}
	}
	// The previous current join is saved before descending so it can be restored once the child
	// has written its SQL.
	var curr = joins.CurrentRef;
	joins.CurrentRef = join;
	join.SetRef = uprepo;
	// The child's columns are prefixed with this join's path, built from the chain of joins
	// separated by "_", plus a dot.
	sqlexpr.CurrentPath = join.GetRefPath("_") + ".";
	sqlexpr.PathAppended = true;

	string xxexpr;
	_RoleRef.ToSql(cntx, rspecs, sqlexpr, joins, (o != null) ? o.RoleRef : null, translatestr, out xxexpr);


	expr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("RoleRef"), xxexpr) : "";

	// Restoring the saved join keeps later references at the original level; without it they would
	// nest under the role join.
	joins.CurrentRef = curr;
	}
	else
	if(_User_UserID != null)
	{
	// Same steps as the role branch, joining Users.ID to UsersRoleHistories.UserID.
	joins.UniqueRequired = false;
	var uprepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();

	UsersRoleHistory o  = entity as UsersRoleHistory;
	if(o != null)
	{
	// Loads the user referenced through UserID when the supplied entity does not hold it yet.
	if(o.User_UserID == null) o.User_UserID = uprepo.LoadUpperUser_UserID(cntx, o);
	}

	SetRefInfo join;
	if(joins.CurrentRef == null)
	{
		// The node key "_User_UserID_" keeps this join apart from the OperatorID join, even though
		// both target Users.
		join = joins.RefRoots.Where(d => d.MemberRef == "_User_UserID_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Users";
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "UserID" };
			join.MemberRef = "_User_UserID_";
			joins.RefRoots.Add(join);
		}
	}
	else
	{
	join = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_UserID_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Users";
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "UserID" };
			join.MemberRef = "_User_UserID_";
			joins.CurrentRef.ChildRefs.Add(join);
			join.ParentRef = joins.CurrentRef;
		}
	}
	var curr = joins.CurrentRef;
	joins.CurrentRef = join;
	join.SetRef = uprepo;
	sqlexpr.CurrentPath = join.GetRefPath("_") + ".";
	sqlexpr.PathAppended = true;

	string xxexpr;
	_User_UserID.ToSql(cntx, rspecs, sqlexpr, joins, (o != null) ? o.User_UserID : null, translatestr, out xxexpr);


	expr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("User_UserID"), xxexpr) : "";

	// Restores the earlier current join so that sibling references are not attached beneath the
	// user join.
	joins.CurrentRef = curr;
	}
	else
	if(_User_OperatorID != null)
	{
	// Same steps again, joining Users.ID to UsersRoleHistories.OperatorID.
	joins.UniqueRequired = false;
	var uprepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUsersRoleHistoryRepo();

	UsersRoleHistory o  = entity as UsersRoleHistory;
	if(o != null)
	{
	// Loads the user referenced through OperatorID when the supplied entity does not hold it yet.
	if(o.User_OperatorID == null) o.User_OperatorID = uprepo.LoadUpperUser_OperatorID(cntx, o);
	}

	SetRefInfo join;
	if(joins.CurrentRef == null)
	{
		join = joins.RefRoots.Where(d => d.MemberRef == "_User_OperatorID_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Users";
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "OperatorID" };
			join.MemberRef = "_User_OperatorID_";
			joins.RefRoots.Add(join);
		}
	}
	else
	{
	join = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_OperatorID_").SingleOrDefault();
		if(join == null)
		{
			join = new SetRefInfo();
			join.JointSetPath_ = rspecs.mapSchema("dbo");
			join.JointSetName_ = @"Users";
			join.JointKeys_ = new string[] { "ID" };
			join.CurrSetPath_ = rspecs.mapSchema("dbo");
			join.CurrSetName_ = @"UsersRoleHistories";
			join.CurrKeys_ = new string[] { "OperatorID" };
			join.MemberRef = "_User_OperatorID_";
			joins.CurrentRef.ChildRefs.Add(join);
			join.ParentRef = joins.CurrentRef;
		}
	}
	var curr = joins.CurrentRef;
	joins.CurrentRef = join;
	join.SetRef = uprepo;
	sqlexpr.CurrentPath = join.GetRefPath("_") + ".";
	sqlexpr.PathAppended = true;

	string xxexpr;
	_User_OperatorID.ToSql(cntx, rspecs, sqlexpr, joins, (o != null) ? o.User_OperatorID : null, translatestr, out xxexpr);


	expr = translatestr ? 
		string.Format(StringResources.MemberAccessFmt, 
			LexicContext.TranslateResource("User_OperatorID"), xxexpr) : "";

	// Restores the earlier current join; when none of the three children is set, the base class
	// handles the whole translation.
	joins.CurrentRef = curr;
	}
	else
	base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
	}
}
}
