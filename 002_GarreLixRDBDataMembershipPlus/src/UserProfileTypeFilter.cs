/*
 * Builds a filter-expression node for UserProfileType entities that offers predicates over its
 * columns and can descend into the related UserProfile records. The constructor fills the option
 * lists with column predicates, a "UserProfile." navigation entry and, unless MemberOpts is set,
 * sub-expression and Not entries. Once GetFilter has been called with that lead, a child
 * UserProfileFilter exists. From then on ChainTrans builds a LINQ Any call and SqlChainTrans
 * builds a SQL join through the child, in place of the base behaviour.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Reflection;
	using Lucene.Net.QueryParsers;
	
	#pragma warning disable 1591
	public class UserProfileTypeFilter : FilterExpr
	{
		/// <summary>
		/// Main list of choices; Options returns it unless a unary operator makes the reduced
		/// _alterOptions list apply.
		/// </summary>
		private List<PredicateMap> _options;
		
		public UserProfileTypeFilter() : this(false){}
		
		/// <summary>
		/// Child filter for the UserProfile navigation, null until GetFilter receives
		/// "UserProfile."; whether it is null decides which branch ChainTrans and SqlChainTrans
		/// take.
		/// </summary>
		private UserProfileFilter __UserProfile = null;

		protected UserProfileFilter _UserProfile
		{
			get { return __UserProfile; }
			set { __UserProfile = value; }
		}
		
		protected System.Type EntityType = null;
		
		/// <summary>
		/// With MemberOpts true, both lists omit their "(" entry and the main list also omits "!",
		/// so the alternate list ends up empty; the flag is finally stored in MemberAccess.
		/// </summary>
		public UserProfileTypeFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(UserProfileType);
			
			PredicateMap pm;
			
			{
				// Input text goes through int.Parse, so a non-numeric value such as "abc" throws
				// FormatException rather than yielding a predicate.
				NumericPredicate npred = new NumericPredicate(
					"dbo", "UserProfileTypes", typeof(UserProfileType), typeof(int), "ID", "ID", 
					false, false, v => { return (Object)int.Parse(v); });
				npred.Parent_ = this;
				pm = new PredicateMap("dbo", "UserProfileTypes", "ID", "ID", npred);
			}
			
			_options.Add(pm);
			{
				StringPredicate spred = new StringPredicate(
					"dbo", "UserProfileTypes", typeof(UserProfileType), typeof(string), "ClrType", "ClrType"
					, true, false);
				spred.xType_ = "String";
				spred.dbType_ = "VarChar";
				spred.Parent_ = this;
				
				pm = new PredicateMap("dbo", "UserProfileTypes", "ClrType", "ClrType", spred);
			}
			
			_options.Add(pm);
			{
				StringPredicate spred = new StringPredicate(
					"dbo", "UserProfileTypes", typeof(UserProfileType), typeof(string), "SerializationProvider", "SerializationProvider"
					, true, false);
				spred.xType_ = "String";
				spred.dbType_ = "VarChar";
				spred.Parent_ = this;
				
				pm = new PredicateMap("dbo", "UserProfileTypes", "SerializationProvider", "SerializationProvider", spred);
			}
			
			_options.Add(pm);
			{
				// SerializeType accepts one of the four listed names. The same column also gets a
				// StringPredicate as ValueFilter, set up like the other string columns.
				DiscreteValuePredicate<string> spred = new DiscreteValuePredicate<string>(
					"dbo", "UserProfileTypes", typeof(UserProfileType), typeof(string), "SerializeType", "SerializeType"
					, true, false
					
, new string[] { "String", "Xml", "Binary", "ProviderSpecific" }
					, true);

						
				spred.ValueFilter = new StringPredicate(
					"dbo", "UserProfileTypes", typeof(UserProfileType), typeof(string), "SerializeType", "SerializeType"
					, true, false);
				(spred.ValueFilter as StringPredicate).xType_ = "String";
				(spred.ValueFilter as StringPredicate).dbType_ = "VarChar";
spred.Parent_ = this;
				
				pm = new PredicateMap("dbo", "UserProfileTypes", "SerializeType", "SerializeType", spred);
			}
			
			_options.Add(pm);
{
	// Navigation entry with no predicate; its lead "UserProfile." is the value IsParentAccess and
	// GetFilter recognise.
	pm = new PredicateMap("dbo", "UserProfileTypes", "UserProfileDot", "UserProfile.", null);
	_options.Add(pm);
}
			if(!MemberOpts)
			{			
				pm = new PredicateMap("dbo", "UserProfileTypes", "", "(", null);
				pm.Description = "Sub-expression";
				_options.Add(pm);
			}
			if(!MemberOpts)
			{			
				pm = new PredicateMap("dbo", "UserProfileTypes", "", "!", null);
				pm.Description = "Not";
				_options.Add(pm);
			}
			
			_alterOptions = new List<PredicateMap>();

			if(!MemberOpts)
			{			
				pm = new PredicateMap("dbo", "UserProfileTypes", "", "(", null);
				pm.Description = "Sub-expression";
				_alterOptions.Add(pm);		
			}
			
			MemberAccess = MemberOpts;
		}		
		
		public override IExpressionNode CreateNew()
		{
			// The parameterless constructor passes MemberOpts false, so the copy gets the full
			// option set and only EOF is carried over.
			return new UserProfileTypeFilter(){ EOF = this.EOF };
		}	
		
		public override FilterExpr CreateNew(bool host)
		{
			return new UserProfileTypeFilter(){ IsHost = host, EOF = this.EOF };
		}
		
		public override List<PredicateMap> Options
		{
			get
			{
				// When childUop is set, or Uop is set on a node that is not a group, only the
				// reduced list is offered.
				if(childUop != null || (Uop != null && !IsGroup))
					return _alterOptions;
				else return _options;
			}
		}			
		
		public override bool IsParentAccess(string Lead)
		{
			return	Lead == "UserProfile.";
		}
		
		
		/// <summary>
		/// Repeated calls with "UserProfile." return the same child instance; any other lead
		/// returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch(Lead)
			{
				case "UserProfile.":  
				{
					if(_UserProfile == null)
					{
						_UserProfile = new UserProfileFilter(true);
// Links the child back to this node as its outer expression.
_UserProfile.OutterExpr = this;						
					}
					return _UserProfile;
				}
			}
			return null;
		}

		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			if(_UserProfile!=null)
			{
				// Both the outer source p and the element d are moved to their UserProfileEnum
				// collection, which is what the Any call ranges over.
				if(p != null) p = Expression.PropertyOrField(p, "UserProfileEnum");
				MemberExpression xp = Expression.PropertyOrField(d, "UserProfileEnum");
				// Checks by interface name whether the collection is queryable, choosing
				// Queryable.Any over Enumerable.Any.
				bool bqll = xp.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();	

				string lxpe;
				
				ParameterExpression xexp = Expression.Parameter(typeof(UserProfile), "x");
				// The child filter is rendered against parameter x as a boolean body, with lxpe
				// receiving its readable text, then wrapped as x => body.
				Expression lambda = _UserProfile.Output(xexp, null, translatestr, out lxpe);
				LambdaExpression lamexp = Expression.Lambda<System.Func<UserProfile, bool>>(lambda, new ParameterExpression[] { xexp });
				
				// The outer source p, when given, takes precedence over the member read from d.
				Expression tprop = p != null ? p : xp;
				
				MethodInfo[] mia;
				MethodInfo anymethod;

				if(!bqll)
				{
					mia = typeof(System.Linq.Enumerable).GetMethods();
					// Picks the single two-argument Any overload whose arguments are
					// IEnumerable<T> and Func<T,bool>.
					anymethod = mia.Where(m => m.Name == "Any" 
							&& m.GetParameters().Length == 2 
							&& m.IsGenericMethod
							&& m.GetParameters()[0].ParameterType.IsGenericType
							&& m.GetParameters()[1].ParameterType.IsGenericType 
							&& m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>) 
							&& m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(System.Func<,>))
					.Single();

					anymethod = anymethod.MakeGenericMethod(new Type[] { typeof(UserProfile) });
				}	
				else
				{
					mia = typeof(System.Linq.Queryable).GetMethods();
					anymethod = mia.Where(m => m.Name == "Any" 
							&& m.GetParameters().Length == 2 
							&& m.IsGenericMethod
							&& m.GetParameters()[0].ParameterType.IsGenericType
							&& m.GetParameters()[1].ParameterType.IsGenericType 
							&& m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(System.Linq.IQueryable<>) 
							&& m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(System.Linq.Expressions.Expression<>))
					.Single();

					// Queryable.Any has one generic parameter, TSource.
					anymethod = anymethod.MakeGenericMethod(new Type[] { typeof(UserProfile) });
				}

				// Static call equivalent to collection.Any(x => childPredicate), true when at
				// least one related profile matches.
				MethodCallExpression exp2 = Expression.Call(null, anymethod, new Expression[] { tprop, lamexp });

				strexpr = translatestr ? string.Format(Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserProfile"), lxpe) : "";

				return exp2;
			}
			else return base.ChainTrans(d, p, translatestr, out strexpr);
		}
				
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if(_UserProfile!=null)
			{
				// Joining UserProfileTypes.ID to UserProfiles.TypeID can produce one row per
				// profile, so the join set is flagged as needing unique results.
				joins.UniqueRequired = true;
					
				UserProfileTypeRepoBase rpo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserProfileTypeRepo();
				UserProfileType elm = entity as UserProfileType;
				// Any UserProfiles already attached to the passed entity are cleared.
				if(elm != null) { elm.UserProfiles = null; }
				SetRefInfo refinf;
				SetRefInfo cref;
				
				if(joins.CurrentRef == null)
				{
					// An existing root reference named "_UserProfile_" is reused, so several
					// conditions on profiles share one join; SingleOrDefault throws if two such
					// entries exist.
					refinf = joins.RefRoots.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
					
					if(refinf == null)
					{
						refinf = new SetRefInfo();
						refinf.JointSetPath_ = rspecs.mapSchema("dbo"); refinf.JointSetName_ = "UserProfiles"; refinf.JointKeys_ = new string[] { "TypeID" };
						refinf.CurrSetPath_ = rspecs.mapSchema("dbo"); refinf.CurrSetName_ = "UserProfileTypes"; refinf.CurrKeys_ = new string[] { "ID" };
						refinf.MemberRef = "_UserProfile_";
						joins.RefRoots.Add(refinf);
					}
				}
				else
				{
					// Inside a nested navigation the join is attached under the current reference
					// instead of at the root, with ParentRef linking it back.
					refinf = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserProfile_").SingleOrDefault();
					
					if(refinf == null)
					{
						refinf = new SetRefInfo();
						refinf.JointSetPath_ = rspecs.mapSchema("dbo"); refinf.JointSetName_ = "UserProfiles"; refinf.JointKeys_ = new string[] { "TypeID" };
						refinf.CurrSetPath_ = rspecs.mapSchema("dbo"); refinf.CurrSetName_ = "UserProfileTypes"; refinf.CurrKeys_ = new string[] { "ID" }; 
						refinf.MemberRef = "_UserProfile_";
						joins.CurrentRef.ChildRefs.Add(refinf);
						refinf.ParentRef = joins.CurrentRef;
					}
				}
				
				// The current reference is saved and switched so the child's SQL resolves against
				// this join, then restored afterwards for sibling conditions; an exception from
				// ToSql leaves it unrestored.
				cref = joins.CurrentRef;
				joins.CurrentRef = refinf;
				
				refinf.SetRef = rpo;
				
				// Column references produced by the child are prefixed with this join's path,
				// joined by "_" and ending in ".".
				sqlexpr.CurrentPath = refinf.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				
				string subexpr;
				
				_UserProfile.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out subexpr);
				
				expr = translatestr ? 
					string.Format(Data.MembershipPlus.Resources.StringResources.MemberAccessFmt, 
						LexicContext.TranslateResource("UserProfile"), subexpr) : 
						"";
				
				joins.CurrentRef = cref;
			}
			else base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}		
	}
}
