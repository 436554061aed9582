/*
 * Describes which columns and related sets of a short-message row a user-built query filter may
 * test. It also turns such a filter into either a LINQ expression tree or SQL joins. The
 * constructor fills a list of PredicateMap options: one per column, plus one per navigable member
 * whose display text ends in a dot. When such a dotted lead is picked, GetFilter creates and
 * caches a nested filter for that member. ChainTrans or SqlChainTrans later translate through the
 * first nested filter that exists, in a fixed order. Nested filters get this object as OutterExpr
 * and, for SQL, share one SetRefTree whose CurrentRef is moved into the member and then restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Filter node for ShortMessage entities. Nine fields below hold nested filters for related
	/// members. Each stays null until GetFilter is called with its lead. Only one of them drives
	/// ChainTrans and SqlChainTrans: the first non-null one in the order of the else-if chains
	/// there.
	/// </summary>
	public class ShortMessageFilter : FilterExpr
	{
		/// <summary>
		/// Options offered when no unary operator is pending. Within this class the list is filled
		/// only in the constructor.
		/// </summary>
		List<PredicateMap> _options;


		/// <summary>
		/// Passes false for MemberOpts, so a filter built this way gets the full option list,
		/// including the sub-expression and negation entries.
		/// </summary>
		public ShortMessageFilter()
			: this(false)
		{
		}

		/// <summary>
		/// Cache of nested filters, one per navigable member, created lazily by GetFilter.
		/// ChainTrans and SqlChainTrans test these for null to decide which member the translation
		/// goes through.
		/// </summary>
		Application_Filter __Application_Ref = null;
		ShortMessageFilter __UpperRef = null;
		ShortMessageTypeFilter __ShortMessageTypeRef = null;
		UserGroupFilter __UserGroupRef = null;
		UserFilter __User_FromID = null;
		UserFilter __User_ToID = null;
		ShortMessageAttachmentFilter __ShortMessageAttachment = null;
		ShortMessageAudienceFilter __ShortMessageAudience = null;
		ShortMessageFilter __ShortMessage = null;
		/// <summary>
		/// Set to typeof(ShortMessage) in the constructor.
		/// </summary>
		protected Type EntityType = null;
		#region Properties
		/// <summary>
		/// Protected wrappers over the cache fields, so derived classes can read or replace a
		/// nested filter. Setting or clearing one changes which branch the translators take.
		/// </summary>
		protected Application_Filter _Application_Ref
		{
			get { return __Application_Ref; }
			set { __Application_Ref = value; }
		}
		protected ShortMessageFilter _UpperRef
		{
			get { return __UpperRef; }
			set { __UpperRef = value; }
		}
		protected ShortMessageTypeFilter _ShortMessageTypeRef
		{
			get { return __ShortMessageTypeRef; }
			set { __ShortMessageTypeRef = value; }
		}
		protected UserGroupFilter _UserGroupRef
		{
			get { return __UserGroupRef; }
			set { __UserGroupRef = value; }
		}
		protected UserFilter _User_FromID
		{
			get { return __User_FromID; }
			set { __User_FromID = value; }
		}
		protected UserFilter _User_ToID
		{
			get { return __User_ToID; }
			set { __User_ToID = value; }
		}
		protected ShortMessageAttachmentFilter _ShortMessageAttachment
		{
			get { return __ShortMessageAttachment; }
			set { __ShortMessageAttachment = value; }
		}
		protected ShortMessageAudienceFilter _ShortMessageAudience
		{
			get { return __ShortMessageAudience; }
			set { __ShortMessageAudience = value; }
		}
		protected ShortMessageFilter _ShortMessage
		{
			get { return __ShortMessage; }
			set { __ShortMessage = value; }
		}
		#endregion
		/// <summary>
		/// Creates a fresh filter of the same kind that carries over only EOF. Nested filters are
		/// not copied, and the parameterless constructor gives the new filter the full option set.
		/// </summary>
		public override IExpressionNode CreateNew()
		{
			return new ShortMessageFilter { EOF=this.EOF };
		}

		/// <summary>
		/// Same as the overload above, but also sets IsHost from the argument.
		/// </summary>
		public override FilterExpr CreateNew(bool host)
		{
			return new ShortMessageFilter {IsHost=host, EOF=this.EOF };
		}

		/// <summary>
		/// GetFilter always passes true for MemberOpts when it builds a nested filter. With true,
		/// the sub-expression and Not entries are left out and the alternate list stays empty. The
		/// flag is stored in MemberAccess at the end.
		/// </summary>
		public ShortMessageFilter(bool MemberOpts)
		{
			// Options appear in the order they are added: scalar columns first, then the member
			// entries, then the operator entries.
			_options = new List<PredicateMap>();

			EntityType = typeof(ShortMessage);

			PredicateMap pmap;

				{
				// Key column: a GUID stored as UniqueIdentifier NOT NULL and handled by a
				// StringPredicate with CLR type String. xType_ and dbType_ record the GUID and
				// column types, and Parent_ links each predicate back to this filter.
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "ID", "ID", false, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NOT NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "ID", "ID", expr);
				}
				_options.Add(pmap);

				{
				// Timestamp columns use DateTimePredicate with DateTimeKind.Utc. CreatedDate is
				// typed DateTime and passes false for both flags.
				DateTimePredicate expr = new DateTimePredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(DateTime), "CreatedDate", "CreatedDate", false, false, DateTimeKind.Utc);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "CreatedDate", "CreatedDate", expr);
				}
				_options.Add(pmap);

				{
				// LastModified and the MsgDataLastModified entry below are typed DateTime? and
				// pass true for both flags.
				DateTimePredicate expr = new DateTimePredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(DateTime?), "LastModified", "LastModified", true, true, DateTimeKind.Utc);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "LastModified", "LastModified", expr);
				}
				_options.Add(pmap);

				{
				DateTimePredicate expr = new DateTimePredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(DateTime?), "MsgDataLastModified", "MsgDataLastModified", true, true, DateTimeKind.Utc);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "MsgDataLastModified", "MsgDataLastModified", expr);
				}
				_options.Add(pmap);

				{
				// Plain text columns. dbType_ tells the NVarChar columns apart from the VarChar
				// column MsgDataMime.
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "MsgDataLink", "MsgDataLink", true, false);
				{ expr.xType_ = "String"; expr.dbType_ = "NVarChar"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "MsgDataLink", "MsgDataLink", expr);
				}
				_options.Add(pmap);

				{
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "MsgDataMime", "MsgDataMime", true, false);
				{ expr.xType_ = "String"; expr.dbType_ = "VarChar"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "MsgDataMime", "MsgDataMime", expr);
				}
				_options.Add(pmap);

				{
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "MsgTitle", "MsgTitle", true, false);
				{ expr.xType_ = "String"; expr.dbType_ = "NVarChar"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "MsgTitle", "MsgTitle", expr);
				}
				_options.Add(pmap);

				{
				// ApplicationID and FromID are GUID foreign keys declared UniqueIdentifier NOT
				// NULL, like ID, and pass false for both flags.
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "ApplicationID", "ApplicationID", false, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NOT NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "ApplicationID", "ApplicationID", expr);
				}
				_options.Add(pmap);

				{
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "FromID", "FromID", false, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NOT NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "FromID", "FromID", expr);
				}
				_options.Add(pmap);

				{
				// TypeID is an int column whose parser is int.Parse. That call throws
				// FormatException on non-numeric text and OverflowException outside the int range,
				// for example on "3000000000".
				NumericPredicate expr = new NumericPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(int), "TypeID", "TypeID", false, false, v=>int.Parse(v));
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "TypeID", "TypeID", expr);
				}
				_options.Add(pmap);

				{
				// GroupID, ReplyToID and ToID are GUID foreign keys declared UniqueIdentifier
				// NULL. Unlike the NOT NULL keys above, they pass true as the first flag.
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "GroupID", "GroupID", true, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "GroupID", "GroupID", expr);
				}
				_options.Add(pmap);

				{
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "ReplyToID", "ReplyToID", true, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "ReplyToID", "ReplyToID", expr);
				}
				_options.Add(pmap);

				{
				StringPredicate expr = new StringPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(String), "ToID", "ToID", true, false);
				{ expr.xType_ = "GUID"; expr.dbType_ = "UniqueIdentifier NULL"; expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "ToID", "ToID", expr);
				}
				_options.Add(pmap);

			// Predicate for object set: Application_Ref
			pmap = new PredicateMap("dbo", "ShortMessages", "Application_RefDot", "Application_Ref.", null);
			// Each Dot entry has no predicate. Its display text ends in a dot and equals a lead
			// accepted by IsParentAccess and GetFilter, so choosing it leads into a nested filter
			// for that member.
			_options.Add(pmap);

			// Predicate for object set: UpperRef
			pmap = new PredicateMap("dbo", "ShortMessages", "UpperRefDot", "UpperRef.", null);
			_options.Add(pmap);

				{
				// UpperRef also gets an ObjectPredicate that tests the related message itself,
				// tied to its key column ReplyToID. UserGroupRef, tied to GroupID, and User_ToID,
				// tied to ToID, get the same kind of entry below.
				ObjectPredicate expr = new ObjectPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(ShortMessage), "UpperRef", "UpperRef", "ReplyToID", "ReplyToID", true, false);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "UpperRef", "UpperRef", expr);
				}
				_options.Add(pmap);

			// Predicate for object set: ShortMessageTypeRef
			pmap = new PredicateMap("dbo", "ShortMessages", "ShortMessageTypeRefDot", "ShortMessageTypeRef.", null);
			_options.Add(pmap);

			// Predicate for object set: UserGroupRef
			pmap = new PredicateMap("dbo", "ShortMessages", "UserGroupRefDot", "UserGroupRef.", null);
			_options.Add(pmap);

				{
				ObjectPredicate expr = new ObjectPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(UserGroup), "UserGroupRef", "UserGroupRef", "GroupID", "GroupID", true, false);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "UserGroupRef", "UserGroupRef", expr);
				}
				_options.Add(pmap);

			// Predicate for object set: User_FromID
			pmap = new PredicateMap("dbo", "ShortMessages", "User_FromIDDot", "User_FromID.", null);
			_options.Add(pmap);

			// Predicate for object set: User_ToID
			pmap = new PredicateMap("dbo", "ShortMessages", "User_ToIDDot", "User_ToID.", null);
			_options.Add(pmap);

				{
				ObjectPredicate expr = new ObjectPredicate("dbo", "ShortMessages", typeof(ShortMessage), typeof(User), "User_ToID", "User_ToID", "ToID", "ToID", true, false);
				{ expr.Parent_ = this; }
				pmap = new PredicateMap("dbo", "ShortMessages", "User_ToID", "User_ToID", expr);
				}
				_options.Add(pmap);

			// Predicate for object set: ShortMessageAttachment
			pmap = new PredicateMap("dbo", "ShortMessages", "ShortMessageAttachmentDot", "ShortMessageAttachment.", null);
			_options.Add(pmap);

			// Predicate for object set: ShortMessageAudience
			pmap = new PredicateMap("dbo", "ShortMessages", "ShortMessageAudienceDot", "ShortMessageAudience.", null);
			_options.Add(pmap);

			// Predicate for object set: ShortMessage
			pmap = new PredicateMap("dbo", "ShortMessages", "ShortMessageDot", "ShortMessage.", null);
			_options.Add(pmap);
			// Sub-expression and Not entries exist only on a top-level filter. They carry an empty
			// column name and no predicate.
			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "ShortMessages", "", "(", null);
				{ pmap.Description = "Sub-expression"; }
				_options.Add(pmap);
			}
			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "ShortMessages", "", "!", null);
				{ pmap.Description = "Not"; }
				_options.Add(pmap);
			}

			// Alternate list that Options returns while a unary operator is pending. It holds only
			// the sub-expression entry, and it is empty when MemberOpts is true.
			_alterOptions = new List<PredicateMap>();

			if (!MemberOpts)
			{
				pmap = new PredicateMap("dbo", "ShortMessages", "", "(", null);
				{ pmap.Description = "Sub-expression"; }
				_alterOptions.Add(pmap);
			}

			// Records whether this filter was built for member access, after both lists are
			// filled.
			MemberAccess = MemberOpts;
		}

		public override List<PredicateMap> Options
		{
			// The condition parses as childUop != null || (Uop != null && !IsGroup). With Uop set
			// and IsGroup false, the alternate list is returned. With Uop set, IsGroup true and
			// childUop null, the full list is returned.
			get { return  childUop!=null || Uop!=null && !IsGroup ? _alterOptions : _options; }
		}


		public override bool IsParentAccess(string Lead)
		{
			// Accepts exactly the nine dotted leads that GetFilter handles and the Dot entries
			// display. Any other string returns false, including a member name without the
			// trailing dot.
			return Lead=="Application_Ref." || Lead=="UpperRef." || Lead=="ShortMessageTypeRef." || Lead=="UserGroupRef." || Lead=="User_FromID." || Lead=="User_ToID." || Lead=="ShortMessageAttachment." || Lead=="ShortMessageAudience." || Lead=="ShortMessage.";
		}


		public override IExpressionNode GetFilter(string Lead)
		{
			// Returns the cached nested filter for the lead, creating it on first use. It is built
			// with MemberOpts true and OutterExpr pointing back here, so later calls with the same
			// lead reuse the same instance and its state. Unknown leads yield null.
			switch(Lead)
			{
			case "Application_Ref.":
				// The test runs once per lead, so a second "Application_Ref." call returns the
				// filter already holding any conditions set on it.
				if(_Application_Ref == null)
				{
					_Application_Ref = new Application_Filter(true);
					_Application_Ref.OutterExpr = this;
				}
				return _Application_Ref;
			case "UpperRef.":
				if(_UpperRef == null)
				{
					// UpperRef and, below, ShortMessage refer to the same entity type, so they
					// nest another ShortMessageFilter. Each level is created only when its lead is
					// requested, so the depth follows what the caller selects.
					_UpperRef = new ShortMessageFilter(true);
					_UpperRef.OutterExpr = this;
				}
				return _UpperRef;
			case "ShortMessageTypeRef.":
				if(_ShortMessageTypeRef == null)
				{
					_ShortMessageTypeRef = new ShortMessageTypeFilter(true);
					_ShortMessageTypeRef.OutterExpr = this;
				}
				return _ShortMessageTypeRef;
			case "UserGroupRef.":
				if(_UserGroupRef == null)
				{
					_UserGroupRef = new UserGroupFilter(true);
					_UserGroupRef.OutterExpr = this;
				}
				return _UserGroupRef;
			case "User_FromID.":
				if(_User_FromID == null)
				{
					_User_FromID = new UserFilter(true);
					_User_FromID.OutterExpr = this;
				}
				return _User_FromID;
			case "User_ToID.":
				if(_User_ToID == null)
				{
					_User_ToID = new UserFilter(true);
					_User_ToID.OutterExpr = this;
				}
				return _User_ToID;
			case "ShortMessageAttachment.":
				if(_ShortMessageAttachment == null)
				{
					_ShortMessageAttachment = new ShortMessageAttachmentFilter(true);
					_ShortMessageAttachment.OutterExpr = this;
				}
				return _ShortMessageAttachment;
			case "ShortMessageAudience.":
				if(_ShortMessageAudience == null)
				{
					_ShortMessageAudience = new ShortMessageAudienceFilter(true);
					_ShortMessageAudience.OutterExpr = this;
				}
				return _ShortMessageAudience;
			case "ShortMessage.":
				if(_ShortMessage == null)
				{
					_ShortMessage = new ShortMessageFilter(true);
					_ShortMessage.OutterExpr = this;
				}
				return _ShortMessage;
			default:
				return null;
			}
		}

		/// <summary>
		/// Builds the expression tree for the member path. d is the expression for the current
		/// entity. p, when given, is a parallel expression extended by the same member name. Only
		/// the first non-null nested filter is translated; when all are null the base class handles
		/// it. When translatestr is true, strexpr gets the nested text wrapped by MemberAccessFmt
		/// with the translated member name; otherwise it is empty.
		/// </summary>
		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			// Application_Ref is read directly without a null test, and the nested filter's Output
			// gets d.Application_Ref as its entity expression.
			if(_Application_Ref != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "Application_Ref");
				Expression eexpr = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out strexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), strexpr) : "";
				return eexpr;
			}
			else
			if(_UpperRef != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "UpperRef");
				// UpperRef is nullable, so the nested test is guarded with d.UpperRef != null.
				// When the tree runs in memory, AndAlso short-circuits and skips the nested member
				// access on a null UpperRef, which would otherwise throw NullReferenceException.
				Expression ch = Expression.NotEqual(Expression.PropertyOrField(d, "UpperRef"), Expression.Constant(null));
				Expression eexpr = _UpperRef.Output(Expression.PropertyOrField(d, "UpperRef"), p, translatestr, out strexpr);
				// The combined test is true only when UpperRef exists and the nested filter's
				// condition holds on it.
				BinaryExpression fexpr = Expression.AndAlso(ch, eexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef"), strexpr) : "";
				return fexpr;
			}
			else
			if(_ShortMessageTypeRef != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "ShortMessageTypeRef");
				Expression eexpr = _ShortMessageTypeRef.Output(Expression.PropertyOrField(d, "ShortMessageTypeRef"), p, translatestr, out strexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageTypeRef"), strexpr) : "";
				return eexpr;
			}
			else
			if(_UserGroupRef != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "UserGroupRef");
				// Same null guard as UpperRef, for the nullable GroupID reference.
				Expression ch = Expression.NotEqual(Expression.PropertyOrField(d, "UserGroupRef"), Expression.Constant(null));
				Expression eexpr = _UserGroupRef.Output(Expression.PropertyOrField(d, "UserGroupRef"), p, translatestr, out strexpr);
				BinaryExpression fexpr = Expression.AndAlso(ch, eexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef"), strexpr) : "";
				return fexpr;
			}
			else
			if(_User_FromID != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "User_FromID");
				Expression eexpr = _User_FromID.Output(Expression.PropertyOrField(d, "User_FromID"), p, translatestr, out strexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromID"), strexpr) : "";
				return eexpr;
			}
			else
			if(_User_ToID != null)
			{
				if (p != null)
					p = Expression.PropertyOrField(p, "User_ToID");
				// Same null guard, for the nullable ToID reference. The User_FromID branch above
				// has none.
				Expression ch = Expression.NotEqual(Expression.PropertyOrField(d, "User_ToID"), Expression.Constant(null));
				Expression eexpr = _User_ToID.Output(Expression.PropertyOrField(d, "User_ToID"), p, translatestr, out strexpr);
				BinaryExpression fexpr = Expression.AndAlso(ch, eexpr);
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToID"), strexpr) : "";
				return fexpr;
			}
			else
			if(_ShortMessageAttachment != null)
			{
				// Collection member: the test becomes Any(x => nested predicate) over
				// ShortMessageAttachmentEnum. It is true when at least one attachment matches and
				// false for an empty collection.
				if (p != null)
					p = Expression.PropertyOrField(p, "ShortMessageAttachmentEnum");
				MemberExpression enext = Expression.PropertyOrField(d, "ShortMessageAttachmentEnum");
				// Type.Name of the generic interface is "IQueryable`1", so this name test matches
				// through the non-generic IQueryable. A queryable source gets Queryable.Any, which
				// keeps the predicate as an expression tree; any other source gets Enumerable.Any
				// with a Func delegate.
				bool isq = enext.Type.GetInterfaces().Where(t=>t.Name=="IQueryable").Any();
				// The nested filter is translated against a fresh parameter x and a null parallel
				// path, so its predicate refers only to the element.
				ParameterExpression param = Expression.Parameter(typeof(ShortMessageAttachment), "x");
				Expression eexpr = _ShortMessageAttachment.Output(param, null, translatestr, out strexpr);
				var expr = Expression.Lambda<Func<ShortMessageAttachment, bool>>(eexpr, new ParameterExpression[] { param });
				// When a parallel path p was given, Any is applied to p.ShortMessageAttachmentEnum
				// instead of d's collection.
				Expression enxt = p==null ? enext : p;
				System.Reflection.MethodInfo meth;
				if(!isq)
				{
					// Finds the two-parameter generic Any(IEnumerable<T>, Func<T,bool>) by
					// reflection. Single throws unless exactly one overload matches.
					var ms = typeof(Enumerable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))).Single();
					// Closes the generic method over the element type so its arguments line up
					// with the collection and the lambda.
					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessageAttachment) });
				}
				else
				{
					// Same lookup on Queryable, for Any(IQueryable<T>, Expression<Func<T,bool>>).
					var ms = typeof(Queryable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))).Single();

					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessageAttachment) });
				}

				// Any is static, so the instance argument is null; the collection and the lambda
				// are the two arguments.
				var call = Expression.Call(null, meth, new Expression[]{ enxt, expr });

				// strexpr was filled by the nested Output call and is wrapped here with the member
				// name.
				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAttachment"), strexpr) : "";
				return call;
			}
			else
			if(_ShortMessageAudience != null)
			{
				// Audiences follow the same Any pattern over ShortMessageAudienceEnum, with an
				// element parameter of type ShortMessageAudience.
				if (p != null)
					p = Expression.PropertyOrField(p, "ShortMessageAudienceEnum");
				MemberExpression enext = Expression.PropertyOrField(d, "ShortMessageAudienceEnum");
				bool isq = enext.Type.GetInterfaces().Where(t=>t.Name=="IQueryable").Any();
				ParameterExpression param = Expression.Parameter(typeof(ShortMessageAudience), "x");
				Expression eexpr = _ShortMessageAudience.Output(param, null, translatestr, out strexpr);
				var expr = Expression.Lambda<Func<ShortMessageAudience, bool>>(eexpr, new ParameterExpression[] { param });
				Expression enxt = p==null ? enext : p;
				System.Reflection.MethodInfo meth;
				if(!isq)
				{
					var ms = typeof(Enumerable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))).Single();
					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessageAudience) });
				}
				else
				{
					var ms = typeof(Queryable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))).Single();

					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessageAudience) });
				}

				var call = Expression.Call(null, meth, new Expression[]{ enxt, expr });

				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAudience"), strexpr) : "";
				return call;
			}
			else
			if(_ShortMessage != null)
			{
				// The ShortMessage collection follows the same pattern over ShortMessageEnum. The
				// SQL join below links its elements to this message through their ReplyToID.
				if (p != null)
					p = Expression.PropertyOrField(p, "ShortMessageEnum");
				MemberExpression enext = Expression.PropertyOrField(d, "ShortMessageEnum");
				bool isq = enext.Type.GetInterfaces().Where(t=>t.Name=="IQueryable").Any();
				ParameterExpression param = Expression.Parameter(typeof(ShortMessage), "x");
				Expression eexpr = _ShortMessage.Output(param, null, translatestr, out strexpr);
				var expr = Expression.Lambda<Func<ShortMessage, bool>>(eexpr, new ParameterExpression[] { param });
				Expression enxt = p==null ? enext : p;
				System.Reflection.MethodInfo meth;
				if(!isq)
				{
					var ms = typeof(Enumerable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>))).Single();
					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessage) });
				}
				else
				{
					var ms = typeof(Queryable).GetMethods();
					meth = ms.Where(m => m.Name == "Any" &&
										(m.GetParameters().Length == 2) &&
										m.IsGenericMethod &&

										m.GetParameters()[0].ParameterType.IsGenericType &&
										m.GetParameters()[1].ParameterType.IsGenericType &&

										(m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)) &&
										(m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>))).Single();

					meth = meth.MakeGenericMethod(new Type[] { typeof(ShortMessage) });
				}

				var call = Expression.Call(null, meth, new Expression[]{ enxt, expr });

				strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), strexpr) : "";
				return call;
			}
			// No nested filter exists, so the base class translates this node.
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}


		/// <summary>
		/// SQL counterpart of ChainTrans, with the same branch order. Each branch registers a join
		/// node for the member in joins and makes it current. It then sets sqlexpr.CurrentPath to
		/// the node's path, lets the nested filter write its SQL, and restores the previous
		/// CurrentRef. When entity is a ShortMessage, missing single references are loaded and
		/// collections are set to null.
		/// </summary>
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if(_Application_Ref != null)
			{
					// Single-valued reference: UniqueRequired is set to false here. Every
					// collection branch below sets it to true.
					joins.UniqueRequired = false;
					// Requires the current DB context to be a MembershipPlusRepoBase. Otherwise
					// the as-cast yields null and the call throws.
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						// Loads Application_Ref only when it is not already set, so the nested
						// ToSql call can receive the related object as its entity.
						if (eagerobj.Application_Ref == null)
							eagerobj.Application_Ref = r.LoadUpperApplication_Ref(cntx, eagerobj);
					}

					SetRefInfo sfi;
					// Join nodes form a tree. At the top level they live in RefRoots; inside
					// another member's translation they become children of CurrentRef. Looking a
					// node up by MemberRef first means a second condition on the same member
					// reuses the node and its join instead of adding another.
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
						if (sfi == null)
						{
							// The new node joins Applications.ID to ShortMessages.ApplicationID,
							// with both schemas mapped from dbo through rspecs.mapSchema.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Applications";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ApplicationID", };
							sfi.MemberRef = "_Application_Ref_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Applications";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ApplicationID", };
							sfi.MemberRef = "_Application_Ref_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							// Links the child back to the node it was added under.
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					// CurrentRef is saved and replaced so that joins added by the nested filter
					// attach under this member. It is restored at the end, so clauses translated
					// afterwards start again from the previous node.
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					// The nested filter receives the loaded Application_Ref when entity was a
					// ShortMessage, and null otherwise.
					_Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.Application_Ref:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_UpperRef != null)
			{
					joins.UniqueRequired = false;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						// UpperRef is loaded only when ReplyToID has a value. A message with a
						// null ReplyToID keeps UpperRef null, and the nested filter then receives
						// null.
						if (eagerobj.ReplyToID != null && eagerobj.UpperRef == null)
							eagerobj.UpperRef = r.LoadUpperUpperRef(cntx, eagerobj);
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
						if (sfi == null)
						{
							// Self-join from ShortMessages.ID on the joined side to ReplyToID on
							// the current side, so the node stands for the message this one refers
							// to through ReplyToID.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessages";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ReplyToID", };
							sfi.MemberRef = "_UpperRef_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UpperRef_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessages";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ReplyToID", };
							sfi.MemberRef = "_UpperRef_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_UpperRef.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.UpperRef:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UpperRef"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_ShortMessageTypeRef != null)
			{
					joins.UniqueRequired = false;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						// ShortMessageTypeRef is loaded whenever it is missing. The join below
						// links ShortMessageTypes.ID to ShortMessages.TypeID.
						if (eagerobj.ShortMessageTypeRef == null)
							eagerobj.ShortMessageTypeRef = r.LoadUpperShortMessageTypeRef(cntx, eagerobj);
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageTypeRef_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageTypes";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "TypeID", };
							sfi.MemberRef = "_ShortMessageTypeRef_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageTypeRef_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageTypes";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "TypeID", };
							sfi.MemberRef = "_ShortMessageTypeRef_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_ShortMessageTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.ShortMessageTypeRef:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageTypeRef"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_UserGroupRef != null)
			{
					joins.UniqueRequired = false;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						// UserGroupRef is loaded only when GroupID has a value. The join links
						// UserGroups.ID to ShortMessages.GroupID.
						if (eagerobj.GroupID != null && eagerobj.UserGroupRef == null)
							eagerobj.UserGroupRef = r.LoadUpperUserGroupRef(cntx, eagerobj);
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "UserGroups";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "GroupID", };
							sfi.MemberRef = "_UserGroupRef_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "UserGroups";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "GroupID", };
							sfi.MemberRef = "_UserGroupRef_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_UserGroupRef.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.UserGroupRef:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserGroupRef"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_User_FromID != null)
			{
					joins.UniqueRequired = false;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						// No key check precedes this load, unlike the User_ToID branch, which
						// tests ToID first.
						if (eagerobj.User_FromID == null)
							eagerobj.User_FromID = r.LoadUpperUser_FromID(cntx, eagerobj);
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_User_FromID_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Users";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "FromID", };
							sfi.MemberRef = "_User_FromID_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_FromID_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Users";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "FromID", };
							sfi.MemberRef = "_User_FromID_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_User_FromID.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.User_FromID:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromID"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_User_ToID != null)
			{
					joins.UniqueRequired = false;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if (eagerobj != null)
					{
						if (eagerobj.ToID != null && eagerobj.User_ToID == null)
							eagerobj.User_ToID = r.LoadUpperUser_ToID(cntx, eagerobj);
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_User_ToID_").SingleOrDefault();
						if (sfi == null)
						{
							// Both user references join Users.ID. They differ in the current-side
							// key, FromID or ToID, and in MemberRef, so each gets its own node and
							// both can appear in one query.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Users";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ToID", };
							sfi.MemberRef = "_User_ToID_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_ToID_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "Users";
							sfi.JointKeys_ = new string[] { "ID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ToID", };
							sfi.MemberRef = "_User_ToID_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_User_ToID.ToSql(cntx, rspecs, sqlexpr, joins, eagerobj!=null ? eagerobj.User_ToID:null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToID"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_ShortMessageAttachment != null)
			{
					// Collection member: UniqueRequired is set to true. ShortMessageAttachments on
					// entity is cleared to null, and the nested filter gets null as its entity
					// because there is no single related object.
					joins.UniqueRequired = true;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if(eagerobj != null)
					{
						eagerobj.ShortMessageAttachments = null;
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageAttachment_").SingleOrDefault();
						if (sfi == null)
						{
							// Reverse join from ShortMessageAttachments.MessageID to
							// ShortMessages.ID: each attachment row points at the message.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageAttachments";
							sfi.JointKeys_ = new string[] { "MessageID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessageAttachment_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageAttachment_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageAttachments";
							sfi.JointKeys_ = new string[] { "MessageID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessageAttachment_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					// No eager object is passed down for a collection, unlike the single-reference
					// branches.
					_ShortMessageAttachment.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAttachment"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_ShortMessageAudience != null)
			{
					joins.UniqueRequired = true;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if(eagerobj != null)
					{
						// Clears loaded audiences on entity, as the attachment branch does.
						eagerobj.ShortMessageAudiences = null;
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageAudience_").SingleOrDefault();
						if (sfi == null)
						{
							// Reverse join from ShortMessageAudiences.MsgID to ShortMessages.ID.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageAudiences";
							sfi.JointKeys_ = new string[] { "MsgID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessageAudience_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageAudience_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessageAudiences";
							sfi.JointKeys_ = new string[] { "MsgID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessageAudience_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					_ShortMessageAudience.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageAudience"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
			if(_ShortMessage != null)
			{
					// Child messages of this one: the same collection handling, with
					// UniqueRequired true and ShortMessages on entity cleared.
					joins.UniqueRequired = true;
					ShortMessageRepoBase r = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
					ShortMessage eagerobj = entity as ShortMessage;
					if(eagerobj != null)
					{
						eagerobj.ShortMessages = null;
					}

					SetRefInfo sfi;
					if (joins.CurrentRef == null)
					{
						sfi = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
						if (sfi == null)
						{
							// Reverse self-join matching ShortMessages rows whose ReplyToID equals
							// the current row's ID. This runs the opposite way to the UpperRef
							// join.
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessages";
							sfi.JointKeys_ = new string[] { "ReplyToID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessage_";
							joins.RefRoots.Add(sfi);
						}
					}
					else
					{
						sfi = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
						if (sfi == null)
						{
							sfi = new SetRefInfo();
							sfi.JointSetPath_ = rspecs.mapSchema("dbo");
							sfi.JointSetName_ = "ShortMessages";
							sfi.JointKeys_ = new string[] { "ReplyToID", };
							sfi.CurrSetPath_ = rspecs.mapSchema("dbo");
							sfi.CurrSetName_ = "ShortMessages";
							sfi.CurrKeys_ = new string[] { "ID", };
							sfi.MemberRef = "_ShortMessage_";
							joins.CurrentRef.ChildRefs.Add(sfi);
							sfi.ParentRef = joins.CurrentRef;
						}
					}
					SetRefInfo saveref = joins.CurrentRef;
					joins.CurrentRef = sfi;
					sfi.SetRef = r;
					sqlexpr.CurrentPath = sfi.GetRefPath("_")+".";
					sqlexpr.PathAppended = true;
					string strexp;
					// The nested ShortMessageFilter writes conditions on the child rows under this
					// node's path, then CurrentRef is restored.
					_ShortMessage.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out strexp);
					expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), strexp) : "";
					joins.CurrentRef = saveref;
			}
			else
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
	}
}
