/*
 * Builds the filter-expression node for UserAssociationType entities. The constructor fills the
 * option lists: ID, TypeName, two navigation leads, and, unless the node is reached by member
 * access, sub-expression and negation entries. GetFilter lazily creates and caches a child filter
 * for each navigation lead. ChainTrans and SqlChainTrans then translate whichever child exists,
 * either into a LINQ Any call over the related collection or into a join-tree entry plus nested
 * SQL. The EventCalendarShareCircle child takes precedence when both are set, and the base class
 * handles the node when neither is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Reflection;
using System.Collections.Concurrent;
using System.Timers;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter expression node class for 'UserAssociationType' type
	/// </summary>
	public class UserAssociationTypeFilter : FilterExpr
	{
		#region Private fields

		/// <summary>
		/// Predicate entries offered while no unary operator restricts choices; filled once in the
		/// constructor and never changed afterwards.
		/// </summary>
		private List<PredicateMap> _options;
		/// <summary>
		/// Child filter for the EventCalendarShareCircle lead; it stays null until GetFilter is
		/// asked for that lead, and whether it is non-null selects the branch taken in ChainTrans
		/// and SqlChainTrans.
		/// </summary>
		private EventCalendarShareCircleFilter __EventCalendarShareCircle = null;
		/// <summary>
		/// Child filter for the UserAssociation lead; it is created on demand by GetFilter and
		/// consulted only when no EventCalendarShareCircle child exists.
		/// </summary>
		private UserAssociationFilter __UserAssociation = null;

		#endregion

		#region Public methods

		#region Constructors

		/// <summary>
		/// Passes false, so both the "(" and "!" entries are included.
		/// </summary>
		public UserAssociationTypeFilter()
			: this(false)
		{
		}

		#endregion

		/// <summary>
		/// Set to typeof(UserAssociationType) by the constructor.
		/// </summary>
		protected Type EntityType = null;

		/// <summary>
		/// MemberOpts true leaves out the sub-expression and negation entries from both lists, as
		/// for the child filters GetFilter creates with true; the flag is also stored in
		/// MemberAccess.
		/// </summary>
		public UserAssociationTypeFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(UserAssociationType);
			PredicateMap pm;
			{
				// Values are parsed with int.Parse, so non-numeric text such as "abc" throws
				// FormatException; Parent_ links the predicate back to this node.
				var pf = new NumericPredicate("dbo", "UserAssociationTypes", typeof(UserAssociationType), typeof(int),
					"ID", "ID", false, false, (v) => int.Parse(v));
				pf.Parent_ = this;
				pm = new PredicateMap("dbo", "UserAssociationTypes", "ID", "ID", pf);
				_options.Add(pm);
			}
			{
				// TypeName offers a fixed list of 13 allowed names, and a StringPredicate typed
				// String/NVarChar is attached as its ValueFilter.
				var pf = new DiscreteValuePredicate<string>("dbo", "UserAssociationTypes", typeof(UserAssociationType), typeof(string),
					"TypeName", "TypeName", false, false,
					new[] { "Family", "Friend", "Work", "Social", "Peer", "Father", "Mother", "Son", "Daughter", "Manager", "Staff", "Chatting", "Other" }, true);
				{
					var vp = new StringPredicate("dbo", "UserAssociationTypes", typeof(UserAssociationType), typeof(string),
						"TypeName", "TypeName", false, false);
					pf.ValueFilter = vp;
					(pf.ValueFilter as StringPredicate).xType_ = "String";
					(pf.ValueFilter as StringPredicate).dbType_ = "NVarChar";
				}
				pf.Parent_ = this;
				pm = new PredicateMap("dbo", "UserAssociationTypes", "TypeName", "TypeName", pf);
				_options.Add(pm);
			}
			{
				// Navigation entries carry no predicate; their keys end in "." to match the leads
				// accepted by IsParentAccess and GetFilter.
				pm = new PredicateMap("dbo", "UserAssociationTypes", "EventCalendarShareCircleDot", "EventCalendarShareCircle.", null);
				_options.Add(pm);
			}
			{
				pm = new PredicateMap("dbo", "UserAssociationTypes", "UserAssociationDot", "UserAssociation.", null);
				_options.Add(pm);
			}
			// The two checks run in sequence, so the final order is ID, TypeName, the two
			// navigation leads, "(", then "!".
			if (!MemberOpts)
			{
				pm = new PredicateMap("dbo", "UserAssociationTypes", "", "(", null);
				pm.Description = "Sub-expression";
				_options.Add(pm);
			}
			if (!MemberOpts)
			{
				pm = new PredicateMap("dbo", "UserAssociationTypes", "", "!", null);
				pm.Description = "Not";
				_options.Add(pm);
			}
			// The alternate list holds only the "(" entry, or nothing at all when MemberOpts is
			// true.
			_alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
				pm = new PredicateMap("dbo", "UserAssociationTypes", "", "(", null);
				pm.Description = "Sub-expression";
				_alterOptions.Add(pm);
			}
			MemberAccess = MemberOpts;
		}

		protected EventCalendarShareCircleFilter _EventCalendarShareCircle
		{
			get { return __EventCalendarShareCircle; }
			set { __EventCalendarShareCircle = value; }
		}

		protected UserAssociationFilter _UserAssociation
		{
			get { return __UserAssociation; }
			set { __UserAssociation = value; }
		}

		#region IExpressionNode Members

		/// <summary>
		/// Only EOF is copied; the cached child filters and IsHost start fresh.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new UserAssociationTypeFilter()
			{
				EOF = this.EOF
			};
		}

		/// <summary>
		/// Same as the other CreateNew overload, but also sets IsHost from the argument.
		/// </summary>
		public override FilterExpr CreateNew(bool host)
		{
			return new UserAssociationTypeFilter()
			{
				IsHost = host,
				EOF = this.EOF
			};
		}

		public override List<PredicateMap> Options
		{
			get
			{
				// With a child unary operator, or with Uop set on a non-group node, the choices
				// shrink to the alternate list, e.g. just "(" for a non-member filter.
				if (childUop != null ||
					(Uop != null && !IsGroup))
					return _alterOptions;
				return _options;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match, including the trailing dot.
		/// </summary>
		public override bool IsParentAccess(string Lead)
		{
			return Lead == "EventCalendarShareCircle." ||
				Lead == "UserAssociation.";
		}

		/// <summary>
		/// An unrecognised lead returns null.
		/// </summary>
		public override IExpressionNode GetFilter(string Lead)
		{
			switch (Lead)
			{
				case "EventCalendarShareCircle.":
					// The child is created once and cached, so repeated calls return the same
					// instance; OutterExpr points it back at this node.
					if (_EventCalendarShareCircle == null)
					{
						_EventCalendarShareCircle = new EventCalendarShareCircleFilter(true);
						_EventCalendarShareCircle.OutterExpr = this;
					}
					return _EventCalendarShareCircle;
				case "UserAssociation.":
					if (_UserAssociation == null)
					{
						_UserAssociation = new UserAssociationFilter(true);
						_UserAssociation.OutterExpr = this;
					}
					return _UserAssociation;
			}

			return null;
		}

		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			if (_EventCalendarShareCircle != null)
			{
				MemberExpression m;

				// When p is given, it is advanced to the same collection property and used as the
				// Any source; m is then only used for the IQueryable test.
				if (p != null)
					p = Expression.PropertyOrField(p, "EventCalendarShareCircleEnum");

				m = Expression.PropertyOrField(d, "EventCalendarShareCircleEnum");

				// local is true when the property type implements the non-generic IQueryable. In
				// that case Queryable.Any with an Expression argument is used; otherwise
				// Enumerable.Any with a Func argument is used.
				bool local = (from t in m.Type.GetInterfaces()
							  where t.Name == "IQueryable"
							  select t).Any();

				string expr;
				ParameterExpression p3 = Expression.Parameter(typeof(EventCalendarShareCircle), "x");
				// The child builds its predicate body over parameter x and returns its text form
				// in expr.
				var k = _EventCalendarShareCircle.Output(p3, null, translatestr, out expr);
				LambdaExpression lambda = Expression.Lambda<Func<EventCalendarShareCircle, bool>>(k, p3);

				Expression thisExpr = p == null ? m : p;

				MethodInfo method;
				if (!local)
				{
					// Reflection picks the two-parameter generic Any overload; Single throws if
					// zero or several overloads match.
					MethodInfo[] mis = typeof(System.Linq.Enumerable).GetMethods();
					method = (from mi in mis
							  where mi.Name == "Any" &&
										mi.GetParameters().Length == 2 &&
										mi.IsGenericMethod &&
										mi.GetParameters()[0].ParameterType.IsGenericType &&
										mi.GetParameters()[1].ParameterType.IsGenericType &&
										mi.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
										mi.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)
							  select mi).Single();
					method = method.MakeGenericMethod(typeof(EventCalendarShareCircle));
				}
				else
				{
					MethodInfo[] mis = typeof(System.Linq.Queryable).GetMethods();
					method = (from mi in mis
							  where mi.Name == "Any" &&
										mi.GetParameters().Length == 2 &&
										mi.IsGenericMethod &&
										mi.GetParameters()[0].ParameterType.IsGenericType &&
										mi.GetParameters()[1].ParameterType.IsGenericType &&
										mi.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
										mi.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)
							  select mi).Single();
					// The method found has one generic parameter, the element type.
					// It is instantiated for that type.
					method = method.MakeGenericMethod(typeof(EventCalendarShareCircle));
				}

				// Builds the static call Any(collection, x => childPredicate), which is true when
				// at least one related item satisfies the child filter.
				var call = Expression.Call(null, method, new Expression[] { thisExpr, lambda });

				// The text combines the translated member name with the child's text, or is empty
				// when translatestr is false.
				strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt,
					LexicContext.TranslateResource("EventCalendarShareCircle", null), expr) : "";

				return call;
			}
			else
			if (_UserAssociation != null)
			{
				// Same steps as the branch above, using UserAssociationEnum and the
				// UserAssociation element type; this branch is reached only when no
				// EventCalendarShareCircle child exists.
				MemberExpression m;

				if (p != null)
					p = Expression.PropertyOrField(p, "UserAssociationEnum");

				m = Expression.PropertyOrField(d, "UserAssociationEnum");

				bool local = (from t in m.Type.GetInterfaces()
							  where t.Name == "IQueryable"
							  select t).Any();

				string expr;
				ParameterExpression p3 = Expression.Parameter(typeof(UserAssociation), "x");
				var k = _UserAssociation.Output(p3, null, translatestr, out expr);
				LambdaExpression lambda = Expression.Lambda<Func<UserAssociation, bool>>(k, p3);

				Expression thisExpr = p == null ? m : p;

				MethodInfo method;
				if (!local)
				{
					MethodInfo[] mis = typeof(System.Linq.Enumerable).GetMethods();
					method = (from mi in mis
							  where mi.Name == "Any" &&
										mi.GetParameters().Length == 2 &&
										mi.IsGenericMethod &&
										mi.GetParameters()[0].ParameterType.IsGenericType &&
										mi.GetParameters()[1].ParameterType.IsGenericType &&
										mi.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
										mi.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)
							  select mi).Single();
					method = method.MakeGenericMethod(typeof(UserAssociation));
				}
				else
				{
					MethodInfo[] mis = typeof(System.Linq.Queryable).GetMethods();
					method = (from mi in mis
							  where mi.Name == "Any" &&
										mi.GetParameters().Length == 2 &&
										mi.IsGenericMethod &&
										mi.GetParameters()[0].ParameterType.IsGenericType &&
										mi.GetParameters()[1].ParameterType.IsGenericType &&
										mi.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
										mi.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)
							  select mi).Single();
					method = method.MakeGenericMethod(typeof(UserAssociation));
				}

				var call = Expression.Call(null, method, new Expression[] { thisExpr, lambda });

				strexpr = translatestr ? string.Format(StringResources.MemberAccessFmt,
					LexicContext.TranslateResource("UserAssociation", null), expr) : "";

				return call;
			}
			else
				return base.ChainTrans(d, p, translatestr, out strexpr);
		}

		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins,
			object entity, bool translatestr, out string expr)
		{
			if (_EventCalendarShareCircle != null)
			{
				joins.UniqueRequired = true;
				var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssociationTypeRepo();
				var t = entity as UserAssociationType;
				if (t != null)
				{
					// The entity's EventCalendarShareCircles collection is cleared when the passed
					// entity is a UserAssociationType.
					t.EventCalendarShareCircles = null;
				}

				SetRefInfo si;
				// At top level the join entry is looked up among RefRoots, otherwise among the
				// current ref's children. Keying on MemberRef means repeated translations reuse
				// one entry, and SingleOrDefault throws if duplicates exist.
				if (joins.CurrentRef == null)
				{
					si = (from d in joins.RefRoots
						  where d.MemberRef == "_EventCalendarShareCircle_"
						  select d).SingleOrDefault();
					if (si == null)
					{
						// Joins EventCalendarShareCircles.AssocTypeID to UserAssociationTypes.ID.
						si = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "EventCalendarShareCircles",
							JointKeys_ = new[] { "AssocTypeID" },
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserAssociationTypes",
							CurrKeys_ = new[] { "ID" },
							MemberRef = "_EventCalendarShareCircle_"
						};
						joins.RefRoots.Add(si);
					}
				}
				else
				{
					si = (from d in joins.CurrentRef.ChildRefs
						  where d.MemberRef == "_EventCalendarShareCircle_"
						  select d).SingleOrDefault();
					if (si == null)
					{
						si = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "EventCalendarShareCircles",
							JointKeys_ = new[] { "AssocTypeID" },
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserAssociationTypes",
							CurrKeys_ = new[] { "ID" },
							MemberRef = "_EventCalendarShareCircle_"
						};
						joins.CurrentRef.ChildRefs.Add(si);
						// ParentRef links the new entry to its parent; GetRefPath is called on
						// this entry below.
						si.ParentRef = joins.CurrentRef;
					}
				}
				// CurrentRef is switched to this join while the child translates, so nested joins
				// attach beneath it; it is restored afterwards.
				SetRefInfo old = joins.CurrentRef;
				joins.CurrentRef = si;
				si.SetRef = repo;

				// The SQL path prefix is this join's path, joined with "_" and followed by a
				// trailing dot, before the child emits its SQL.
				sqlexpr.CurrentPath = si.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_EventCalendarShareCircle.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);

				// The child's text is replaced by the member-access wording, or by an empty string
				// when not translating.
				expr = translatestr ? string.Format(StringResources.MemberAccessFmt,
					LexicContext.TranslateResource("EventCalendarShareCircle", null), expr) : "";

				joins.CurrentRef = old;
			}
			else
			if (_UserAssociation != null)
			{
				joins.UniqueRequired = true;
				var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateUserAssociationTypeRepo();
				var t = entity as UserAssociationType;
				if (t != null)
				{
					// Clears the entity's UserAssociations collection, mirroring the other branch.
					t.UserAssociations = null;
				}

				SetRefInfo si;
				if (joins.CurrentRef == null)
				{
					si = (from d in joins.RefRoots
						  where d.MemberRef == "_UserAssociation_"
						  select d).SingleOrDefault();
					if (si == null)
					{
						// Joins UserAssociations.TypeID to UserAssociationTypes.ID.
						si = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "UserAssociations",
							JointKeys_ = new[] { "TypeID" },
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserAssociationTypes",
							CurrKeys_ = new[] { "ID" },
							MemberRef = "_UserAssociation_"
						};
						joins.RefRoots.Add(si);
					}
				}
				else
				{
					si = (from d in joins.CurrentRef.ChildRefs
						  where d.MemberRef == "_UserAssociation_"
						  select d).SingleOrDefault();
					if (si == null)
					{
						si = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "UserAssociations",
							JointKeys_ = new[] { "TypeID" },
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserAssociationTypes",
							CurrKeys_ = new[] { "ID" },
							MemberRef = "_UserAssociation_"
						};
						joins.CurrentRef.ChildRefs.Add(si);
						si.ParentRef = joins.CurrentRef;
					}
				}
				SetRefInfo old = joins.CurrentRef;
				joins.CurrentRef = si;
				si.SetRef = repo;

				sqlexpr.CurrentPath = si.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
				_UserAssociation.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);

				expr = translatestr ? string.Format(StringResources.MemberAccessFmt,
					LexicContext.TranslateResource("UserAssociation", null), expr) : "";

				// Restores the saved CurrentRef so that later siblings attach at the original
				// level.
				joins.CurrentRef = old;
			}
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);

		}

		#endregion

		#endregion
	}
}
