/*
 * Describes which columns and relations of a ShortMessageAudience a query filter can use, and
 * turns terms that walk into the message or the user into LINQ expressions and SQL joins. The
 * constructor fills two option lists, and Options chooses between them by the node's operator
 * state. GetFilter builds at most one ShortMessageFilter and one UserFilter on demand, one for
 * each navigation lead. ChainTrans and SqlChainTrans check the message child first, then the user
 * child, and otherwise defer to the base class.
 */
using System;
using System.Collections.Generic; //List<>
using System.Linq;
using System.Data;
using System.Data.Common; //DbConnection
using System.Linq.Expressions; //Expression
using System.Text.RegularExpressions; //Regex
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public class ShortMessageAudienceFilter: FilterExpr
	{
		/// <summary>
		/// Full option list: the two GUID keys, VoteCount, LockIt, the two navigation leads, and
		/// the "(" and "!" entries unless in member-access mode.
		/// </summary>
		private List<PredicateMap> _options;
		        public ShortMessageAudienceFilter(): this(false) {}
		/// <summary>
		/// Child filters for the related message and user. Each stays null until its lead is
		/// requested through GetFilter, and a non-null child switches translation to its join path.
		/// </summary>
		protected ShortMessageFilter _ShortMessageRef { get { return __ShortMessageRef; } set { __ShortMessageRef = value; } }
		private ShortMessageFilter __ShortMessageRef = null;
		protected UserFilter _UserRef { get { return __UserRef; } set { __UserRef = value; } }
		private UserFilter __UserRef = null;
		protected System.Type EntityType = null;
		
		/// <summary>
		/// When MemberOpts is true, the grouping and negation entries are left out and the
		/// alternate list stays empty; the flag is stored in MemberAccess.
		/// </summary>
		public ShortMessageAudienceFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(ShortMessageAudience);
			PredicateMap popt;
			StringPredicate spred =
			new StringPredicate("dbo", "ShortMessageAudiences", typeof(ShortMessageAudience),
			typeof(string), "MsgID", "MsgID", false ,false );
			// Both keys are GUID strings with a non-null uniqueidentifier database type; Parent_
			// ties each predicate back to this filter.
			spred.xType_ = "GUID"; spred.dbType_ = "UniqueIdentifier NOT NULL"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "MsgID", "MsgID", spred);
			_options.Add(popt);
			spred =
			new StringPredicate("dbo", "ShortMessageAudiences", typeof(ShortMessageAudience),
			typeof(string), "UserID", "UserID", false ,false );
			spred.xType_ = "GUID"; spred.dbType_ = "UniqueIdentifier NOT NULL"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "UserID", "UserID", spred);
			_options.Add(popt);
			
			NumericPredicate nmpred =
			new NumericPredicate("dbo", "ShortMessageAudiences", typeof(ShortMessageAudience),
			typeof(int), "VoteCount", "VoteCount", false ,false,delegate(string v){ return int.Parse(v); } );
			
			nmpred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "VoteCount", "VoteCount", nmpred);
			_options.Add(popt);
			
			BoolPredicate blpred =
			new BoolPredicate("dbo", "ShortMessageAudiences",  typeof(ShortMessageAudience),
			typeof(bool?), "LockIt", "LockIt", true, true);
			blpred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "LockIt", "LockIt", blpred);
			_options.Add(popt);
			// Navigation entries carry no predicate; choosing one of them leads through GetFilter
			// to the matching child filter.
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "ShortMessageRefDot", "ShortMessageRef.", null);
			_options.Add(popt);
			popt = new PredicateMap("dbo", "ShortMessageAudiences", "UserRefDot", "UserRef.", null);
			_options.Add(popt);
			
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAudiences", "", "(", null);
				popt.Description = "Sub-expression";
				_options.Add(popt);
			}
			
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAudiences", "", "!", null);
				popt.Description = "Not";
				_options.Add(popt);
			}
			// Options returns this list in place of the full one while an operator is pending; it
			// holds only "(", or nothing in member-access mode.
			_alterOptions = new List<PredicateMap>();
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAudiences", "", "(", null);
				popt.Description = "Sub-expression";
				_alterOptions.Add(popt);
			}
			this.MemberAccess = MemberOpts;
		}

		public override IExpressionNode CreateNew()
		{
			// The copy keeps only EOF and is built in non-member mode, so it carries "(" and "!".
			return new ShortMessageAudienceFilter() { EOF = this.EOF };
		}
		
		public override FilterExpr CreateNew(bool host)
		{
			return new ShortMessageAudienceFilter() { IsHost = host, EOF = this.EOF };
		}
		
		public override List<PredicateMap> Options 
		{
			get
			{
				// A pending operator on the child, or on this non-group node, narrows the choices
				// to the alternate list.
				if( childUop != null || ( this.Uop != null && !IsGroup ) ) return _alterOptions;
				return _options;
			}
		}
		
		public override bool IsParentAccess(string Lead)
		{
			// Exactly the two navigation leads count as parent access; any other text returns
			// false.
			return Lead == "ShortMessageRef." || Lead == "UserRef.";
		}
		
		public override IExpressionNode GetFilter(string Lead)
		{
			// Each child is created once and then reused for its lead, so terms added through it
			// gather there; unknown leads return null.
			switch(Lead)
			{
				case "ShortMessageRef.":
				if(_ShortMessageRef == null)
				{
					// Children are built in member mode and point back through OutterExpr.
					_ShortMessageRef = new ShortMessageFilter( true );
					_ShortMessageRef.OutterExpr = this;
				}
				return _ShortMessageRef;
				
				case "UserRef.":
				if(_UserRef == null)
				{
					_UserRef = new UserFilter( true );
					_UserRef.OutterExpr = this;
				}
				return _UserRef;
				
			}
			return null;
		}

		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			// The message child is checked first; when both children exist, this method translates
			// only that one and does not reach _UserRef.
			if( _ShortMessageRef != null )
			{
				if( p != null ) p = Expression.PropertyOrField(p, "ShortMessageRef");
				string t;
				Expression q = _ShortMessageRef.Output( Expression.PropertyOrField(d, "ShortMessageRef"), p, translatestr, out t );
				strexpr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageRef"), t ) : "";
				return q;
			}
			// Same stepping as for the message, into the UserRef member, so the child builds its
			// predicate against the user object.
			if( _UserRef != null )
			{
				if( p != null ) p = Expression.PropertyOrField(p, "UserRef");
				string t;
				Expression q = _UserRef.Output( Expression.PropertyOrField(d, "UserRef"), p, translatestr, out t );
				strexpr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef"), t ) : "";
				return q;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if( _ShortMessageRef != null )
			{
				joins.UniqueRequired = false;
				// The context must be a MembershipPlusRepoBase, or the as-cast yields null and
				// this call throws.
				ShortMessageAudienceRepoBase refMan = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageAudienceRepo();
				ShortMessageAudience joinEnt = entity as ShortMessageAudience;
				if( joinEnt != null )
				{
					// With an entity supplied, its related message is loaded on demand so the
					// child's ToSql receives it.
					if( joinEnt.ShortMessageRef == null ) joinEnt.ShortMessageRef = refMan.LoadUpperShortMessageRef(cntx, joinEnt);
				}
				
				
				SetRefInfo setRef;
				// The join is found or added by MemberRef, among the roots at top level or else
				// under the current reference, so repeated terms reuse one join.
				if( joins.CurrentRef == null )
				{
					setRef = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageRef_").SingleOrDefault();
					if( setRef == null )
					{
						// Join condition: ShortMessages.ID equals ShortMessageAudiences.MsgID,
						// with schemas mapped through rspecs.
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "ShortMessages", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAudiences", CurrKeys_ = new string[]{ "MsgID" }
						, MemberRef = "_ShortMessageRef_" };
						joins.RefRoots.Add(setRef);
					}
				}
				else
				{
					setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageRef_").SingleOrDefault();
					if( setRef == null )
					{
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "ShortMessages", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAudiences", CurrKeys_ = new string[]{ "MsgID" }
						, MemberRef = "_ShortMessageRef_" };
						joins.CurrentRef.ChildRefs.Add(setRef);
						setRef.ParentRef = joins.CurrentRef;
					}
				}
				// The outer reference is saved here and restored after the child runs, so sibling
				// terms that follow are placed at the outer level again.
				SetRefInfo saveRef = joins.CurrentRef;
				
				
				
				joins.CurrentRef = setRef;
				setRef.SetRef = refMan;
				// The child's column names are prefixed with this join's path, built with "_"
				// separators and a trailing dot.
				sqlexpr.CurrentPath = setRef.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string t;
				_ShortMessageRef.ToSql( cntx, rspecs, sqlexpr, joins, (joinEnt != null)?joinEnt.ShortMessageRef:null, translatestr, out t );
				expr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageRef"), t ) : "";
				joins.CurrentRef = saveRef;
				return;
			}
			if( _UserRef != null )
			{
				// Same steps as the message branch, but joining Users.ID to
				// ShortMessageAudiences.UserID. It is keyed by "_UserRef_", so the two joins stay
				// separate entries in the tree.
				joins.UniqueRequired = false;
				ShortMessageAudienceRepoBase refMan = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageAudienceRepo();
				ShortMessageAudience joinEnt = entity as ShortMessageAudience;
				if( joinEnt != null )
				{
					// The related user is loaded only when the supplied entity does not already
					// hold one.
					if( joinEnt.UserRef == null ) joinEnt.UserRef = refMan.LoadUpperUserRef(cntx, joinEnt);
				}
				
				
				SetRefInfo setRef;
				if( joins.CurrentRef == null )
				{
					setRef = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if( setRef == null )
					{
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAudiences", CurrKeys_ = new string[]{ "UserID" }
						, MemberRef = "_UserRef_" };
						joins.RefRoots.Add(setRef);
					}
				}
				else
				{
					setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
					if( setRef == null )
					{
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAudiences", CurrKeys_ = new string[]{ "UserID" }
						, MemberRef = "_UserRef_" };
						joins.CurrentRef.ChildRefs.Add(setRef);
						setRef.ParentRef = joins.CurrentRef;
					}
				}
				SetRefInfo saveRef = joins.CurrentRef;
				
				
				
				joins.CurrentRef = setRef;
				setRef.SetRef = refMan;
				sqlexpr.CurrentPath = setRef.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string t;
				_UserRef.ToSql( cntx, rspecs, sqlexpr, joins, (joinEnt != null)?joinEnt.UserRef:null, translatestr, out t );
				expr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef"), t ) : "";
				// Restoring the outer reference keeps later terms from nesting under the user
				// join.
				joins.CurrentRef = saveRef;
				return;
			}
			// Neither navigation was requested, so the column terms go to the base class.
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
		
	} //End of class ShortMessageAudienceFilter
	
} //End of namespace GarreLix.RDB.Data.MembershipPlus
