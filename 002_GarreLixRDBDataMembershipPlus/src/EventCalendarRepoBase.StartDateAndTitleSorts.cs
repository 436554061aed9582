/*
 * Sort nodes for the EventCalendar table's EventDuration, StartDate, Title and EventStatus columns
 * turn a requested ordering into either LINQ calls or ORDER BY text. The StartDate, Title and
 * EventStatus nodes build an expression tree that reads their column from each item. They add it
 * as OrderBy or ThenBy to an IQueryable, which keeps the tree, or to an in-memory sequence, which
 * uses the compiled delegate. UpdateQuery applies a node and then follows CurrThenBy, so a chain
 * of nodes becomes one multi-key ordering. ToSql appends the column to SqlQueryExpr.OrderExpr, and
 * loadOptions fills _thenBys with the nodes that may follow this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
	#region EventCalendarRepoBase
	/// <summary>
	/// Generic Base repository which contains CRUD procedures specific
	/// to corresponding <c>EventCalendar</c> persistent class.
	/// </summary>
	public abstract partial class EventCalendarRepoBase: IJointSet
	{
		public partial class EventDurationSort : SortNode
		{
			/// <summary>
			/// Writes this column's ORDER BY term into sqlexpr.OrderExpr, using the node's
			/// Ascending property for the direction. The joins and cntx arguments are not read
			/// here.
			/// </summary>
			public override void				ToSql (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// A comma goes in front only when earlier terms exist. For example, the first node
				// writes just its column and direction, and a second node appends ", " followed by
				// its own term.
				string	fk	= (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
				
				// Without a path the column is qualified by the mapped schema and the quoted
				// EventCalendar table name. With a path, the quoted column is written straight
				// after sqlexpr.CurrentPath with no "." added.
				if (! sqlexpr.PathAppended)
				    sqlexpr.OrderExpr.Append (fk+rspecs.mapSchema("dbo")+
					                          rspecs._elq+"EventCalendar"+rspecs._erq+
					                          "."+rspecs._elq+"EventDuration"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
				else
				    sqlexpr.OrderExpr.Append (fk+sqlexpr.CurrentPath+
					                          rspecs._elq+"EventDuration"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
			}
			
			/// <summary>
			/// Builds the candidate secondary sorts: 11 column nodes of this table, then 5
			/// reference nodes. The list leaves out EventDurationSort itself, so a column cannot be
			/// chosen to follow itself.
			/// </summary>
			protected override void				loadOptions ()
			{
				// The first constructor argument is the nullable flag. It is false for ID,
				// CreateDate, StartDate and Title and true for the rest, and EventTypeIDSort alone
				// also sets the wrapped flag.
				List<SortNode>	mThenBys	= new List<SortNode> (new SortNode[] {
					new EventCalendarRepoBase.IDSort			(false, false, false, false),
					new EventCalendarRepoBase.CreateDateSort	(false, false, false, false),
					new EventCalendarRepoBase.StartDateSort		(false, false, false, false),
					new EventCalendarRepoBase.TitleSort			(false, false, false, false),
					new EventCalendarRepoBase.EventStatusSort	(true , false, false, false),
					new EventCalendarRepoBase.SubTitleSort		(true , false, false, false),
					new EventCalendarRepoBase.ApplicationIDSort	(true , false, false, false),
					new EventCalendarRepoBase.CreatedUserIDSort	(true , false, false, false),
					new EventCalendarRepoBase.EventTypeIDSort	(true , true , false, false),
					new EventCalendarRepoBase.GroupIDSort		(true , false, false, false),
					new EventCalendarRepoBase.UserIDSort		(true , false, false, false),
				}); mThenBys.AddRange (new SortNode[] {
					new EventCalendarRepoBase.Application_RefSort (true, false, false),
					new EventCalendarRepoBase.EventTypeRefSort		(true, false, false),
					new EventCalendarRepoBase.UserGroupRefSort		(true, false, false),
					new EventCalendarRepoBase.User_UserIDSort	(true, false, false),
					new EventCalendarRepoBase.User_CreatedUserIDSort	(true, false, false),
				});
				
				// A node below the top of a chain marks every candidate as not top-of-chain too,
				// so the same rule applies when those candidates load their own options.
				if (! IsTopChain)
				{
					foreach (SortNode node in mThenBys)
					{
						SortNode nd		= ((SortNode) node);
						nd.IsTopChain	= false;
					}
					
					// Only the first CurrTableSortBase found among the previous node's options is
					// carried over, because of the break. When PrevBy is null nothing is added.
					if (PrevBy != null)
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode nd		= ((SortNode) node);
							if (nd is CurrTableSortBase) // shortcut
							{
							    mThenBys.Add (nd);
							    break;
							}
						}
				}
				
				// The options are frozen into an array that replaces whatever _thenBys held
				// before.
				_thenBys		= mThenBys.ToArray ();
			}
		}
		
		
		/// <summary>
		/// Sorts EventCalendar rows by StartDate, read as a DateTime, through LINQ or SQL.
		/// </summary>
		public class StartDateSort : SortNode
		{
			public						StartDateSort			()
			{
			}
			
			/// <summary>
			/// This overload leaves IsBool at its default. The four-argument overload below sets
			/// every flag.
			/// </summary>
			public						StartDateSort			(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsItemNamed		= isnamed;
			}
			
			public						StartDateSort			(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsBool			= isbool;
				IsItemNamed		= isnamed;
			}
			
			/// <summary>
			/// Returns a fresh node built with the parameterless constructor, so the flags and
			/// options of this instance are not copied.
			/// </summary>
			public override SortNode	CreateNode				()
			{
				return new StartDateSort ();
			}
			
			public override string		Name					{ get { return "StartDate";			} }
			public override string		Property				{ get { return "StartDate";			} }
			/// <summary>
			/// Next always reads as null, and any value assigned to it is discarded. Chaining goes
			/// through CurrThenBy instead.
			/// </summary>
			public override SortNode	Next					{ get { return null;				} set {} }
			
			/// <summary>
			/// Applies this key and then, recursively, the key of each node reached through
			/// CurrThenBy. For example, StartDate followed by Title on a plain list gives
			/// OrderBy(StartDate) and then ThenBy(Title).
			/// </summary>
			public override void		UpdateQuery<T>			(ref IEnumerable<T> Enum, out bool Suc)
			{SortNode mThenBy;
				Append<T> (ref Enum, out mThenBy, out Suc);
				
				// Append sets mThenBy to this node, so the walk continues from this node's
				// CurrThenBy. It stops at the first null link or at a failed step.
				if (mThenBy.CurrThenBy != null && Suc)
					mThenBy.CurrThenBy.UpdateQuery<T> (ref Enum, out Suc);
			}
			
			public override void		Append<T>				(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T> (ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Suc is always set to true, and next is always this node.
			/// </summary>
			public override void		Append<T>				(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				// An explicit Asc value overrides the node's Ascending setting for this call only.
				// The ToSql method does not see this override.
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				// Reuses Provider.p when it is set, so the lambda binds the same parameter
				// instance that Provider.Accessor refers to. A lambda whose body uses a parameter
				// it does not declare fails when compiled or executed.
				ParameterExpression
							mParam	= Provider.p == null ? Expression.Parameter  (typeof (T), "d") : Provider.p;
				// The member is read from Provider.Accessor when one is set, otherwise from the
				// item itself. The "as" cast gives null unless the member's type is exactly
				// DateTime, and Compile below would then throw.
				Expression<Func<T, DateTime>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
						Provider.Accessor == null ? (Expression) mParam :
						Provider.Accessor,		"StartDate"
					),
					mParam) as Expression<Func<T, DateTime>>);
					
				Func<T, 	DateTime>
							mKeyAccessor	= (mPredicate.Compile ());
				
				// IOrderedQueryable is tested before IQueryable because it derives from it: a
				// sequence that is already ordered gets ThenBy, keeping its earlier keys, while
				// any other sequence starts a new ordering. Queryables receive the expression so a
				// provider can translate it, and in-memory sequences receive the compiled
				// delegate.
				if (Enum is IOrderedQueryable<T>)
				    Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
				                    	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Same as the overload above, but the caller supplies both the lambda parameter p and
			/// the expression cac that leads to the object holding StartDate. cac must be built on
			/// p.
			/// </summary>
			public override void		Append<T>				(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				// Stores p in Provider.p, where the other Append overload picks it up as its
				// lambda parameter on later calls.
				Provider.p			= p;
				Expression<Func<T, DateTime>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
                            cac,
						"StartDate"
					),
					new ParameterExpression[] {p}) as Expression<Func<T, DateTime>>);
					
				Func<T, DateTime>
							mKeyAccessor	= (mPredicate.Compile ());
				
				if (Enum is IOrderedQueryable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
						            	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Writes the StartDate term the same way EventDurationSort does, taking its direction
			/// from Ascending.
			/// </summary>
			public override void		ToSql				(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string	fk	= (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
				
				if (! sqlexpr.PathAppended)
				    sqlexpr.OrderExpr.Append (fk+rspecs.mapSchema("dbo")+
					                          rspecs._elq+"EventCalendar"+rspecs._erq+
					                          "."+rspecs._elq+"StartDate"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
				else
				    sqlexpr.OrderExpr.Append (fk+sqlexpr.CurrentPath+
					                          rspecs._elq+"StartDate"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
			}
			
			/// <summary>
			/// Offers the same candidates as the EventDurationSort options, except that
			/// EventDurationSort is offered in place of StartDateSort. The not-top-chain handling
			/// is the same as well.
			/// </summary>
			protected override void				loadOptions ()
			{
				List<SortNode>	mThenBys	= new List<SortNode> (new SortNode[] {
					new EventCalendarRepoBase.IDSort			(false, false, false, false),
					new EventCalendarRepoBase.CreateDateSort	(false, false, false, false),
					new EventCalendarRepoBase.EventDurationSort	(false, false, false, false),
					new EventCalendarRepoBase.TitleSort			(false, false, false, false),
					new EventCalendarRepoBase.EventStatusSort	(true , false, false, false),
					new EventCalendarRepoBase.SubTitleSort		(true , false, false, false),
					new EventCalendarRepoBase.ApplicationIDSort	(true , false, false, false),
					new EventCalendarRepoBase.CreatedUserIDSort	(true , false, false, false),
					new EventCalendarRepoBase.EventTypeIDSort	(true , true , false, false),
					new EventCalendarRepoBase.GroupIDSort		(true , false, false, false),
					new EventCalendarRepoBase.UserIDSort		(true , false, false, false),
				}); mThenBys.AddRange (new SortNode[] {
					new EventCalendarRepoBase.Application_RefSort (true, false, false),
					new EventCalendarRepoBase.EventTypeRefSort		(true, false, false),
					new EventCalendarRepoBase.UserGroupRefSort		(true, false, false),
					new EventCalendarRepoBase.User_UserIDSort	(true, false, false),
					new EventCalendarRepoBase.User_CreatedUserIDSort	(true, false, false),
				});
				
				if (! IsTopChain)
				{
					foreach (SortNode node in mThenBys)
					{
						SortNode nd		= ((SortNode) node);
						nd.IsTopChain	= false;
					}
					
					if (PrevBy != null)
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode nd		= ((SortNode) node);
							if (nd is CurrTableSortBase) // shortcut
							{
							    mThenBys.Add (nd);
							    break;
							}
						}
				}
				
				_thenBys		= mThenBys.ToArray ();
			}
		}
		
		
		/// <summary>
		/// Sorts EventCalendar rows by Title, read as a String, through LINQ or SQL.
		/// </summary>
		public class TitleSort : SortNode
		{
			public						TitleSort			()
			{
			}
			
			public						TitleSort			(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsItemNamed		= isnamed;
			}
			
			public						TitleSort			(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsBool			= isbool;
				IsItemNamed		= isnamed;
			}
			
			public override SortNode	CreateNode				()
			{
				return new TitleSort ();
			}
			
			public override string		Name					{ get { return "Title";			} }
			public override string		Property				{ get { return "Title";			} }
			public override SortNode	Next					{ get { return null;				} set {} }
			
			/// <summary>
			/// Applies the Title key and then follows the CurrThenBy chain, as StartDateSort does.
			/// </summary>
			public override void		UpdateQuery<T>			(ref IEnumerable<T> Enum, out bool Suc)
			{SortNode mThenBy;
				Append<T> (ref Enum, out mThenBy, out Suc);
				
				if (mThenBy.CurrThenBy != null && Suc)
					mThenBy.CurrThenBy.UpdateQuery<T> (ref Enum, out Suc);
			}
			
			public override void		Append<T>				(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T> (ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Picks the direction and parameter exactly as StartDateSort does, but with a String
			/// key.
			/// </summary>
			public override void		Append<T>				(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				ParameterExpression
							mParam	= Provider.p == null ? Expression.Parameter  (typeof (T), "d") : Provider.p;
				// The member must be declared as String. Any other type makes the "as" cast null,
				// and Compile then throws.
				Expression<Func<T, String>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
						Provider.Accessor == null ? (Expression) mParam :
						Provider.Accessor,		"Title"
					),
					mParam) as Expression<Func<T, String>>);
					
				Func<T, 	String>
							mKeyAccessor	= (mPredicate.Compile ());
				
				// Queryables leave string ordering to the provider. In-memory sequences use the
				// default string comparer, which puts null titles before any text when ascending.
				if (Enum is IOrderedQueryable<T>)
				    Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
				                    	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Caller-supplied variant: it binds "Title" on cac, stores p in Provider.p, and then
			/// branches in the same way as the overload above.
			/// </summary>
			public override void		Append<T>				(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				Provider.p			= p;
				Expression<Func<T, String>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
                            cac,
						"Title"
					),
					new ParameterExpression[] {p}) as Expression<Func<T, String>>);
					
				Func<T, String>
							mKeyAccessor	= (mPredicate.Compile ());
				
				if (Enum is IOrderedQueryable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
						            	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Appends the quoted Title column and its direction, putting a comma first when
			/// OrderExpr is not empty.
			/// </summary>
			public override void		ToSql				(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string	fk	= (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
				
				if (! sqlexpr.PathAppended)
				    sqlexpr.OrderExpr.Append (fk+rspecs.mapSchema("dbo")+
					                          rspecs._elq+"EventCalendar"+rspecs._erq+
					                          "."+rspecs._elq+"Title"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
				else
				    sqlexpr.OrderExpr.Append (fk+sqlexpr.CurrentPath+
					                          rspecs._elq+"Title"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
			}
			
			/// <summary>
			/// Offers every other column and the five reference sorts, with TitleSort being the one
			/// left out of the list.
			/// </summary>
			protected override void				loadOptions ()
			{
				List<SortNode>	mThenBys	= new List<SortNode> (new SortNode[] {
					new EventCalendarRepoBase.IDSort			(false, false, false, false),
					new EventCalendarRepoBase.CreateDateSort	(false, false, false, false),
					new EventCalendarRepoBase.EventDurationSort	(false, false, false, false),
					new EventCalendarRepoBase.StartDateSort		(false, false, false, false),
					new EventCalendarRepoBase.EventStatusSort	(true , false, false, false),
					new EventCalendarRepoBase.SubTitleSort		(true , false, false, false),
					new EventCalendarRepoBase.ApplicationIDSort	(true , false, false, false),
					new EventCalendarRepoBase.CreatedUserIDSort	(true , false, false, false),
					new EventCalendarRepoBase.EventTypeIDSort	(true , true , false, false),
					new EventCalendarRepoBase.GroupIDSort		(true , false, false, false),
					new EventCalendarRepoBase.UserIDSort		(true , false, false, false),
				}); mThenBys.AddRange (new SortNode[] {
					new EventCalendarRepoBase.Application_RefSort (true, false, false),
					new EventCalendarRepoBase.EventTypeRefSort		(true, false, false),
					new EventCalendarRepoBase.UserGroupRefSort		(true, false, false),
					new EventCalendarRepoBase.User_UserIDSort	(true, false, false),
					new EventCalendarRepoBase.User_CreatedUserIDSort	(true, false, false),
				});
				
				if (! IsTopChain)
				{
					foreach (SortNode node in mThenBys)
					{
						SortNode nd		= ((SortNode) node);
						nd.IsTopChain	= false;
					}
					
					if (PrevBy != null)
						foreach (SortNode node in PrevBy.ThenBys)
						{
							SortNode nd		= ((SortNode) node);
							if (nd is CurrTableSortBase) // shortcut
							{
							    mThenBys.Add (nd);
							    break;
							}
						}
				}
				
				_thenBys		= mThenBys.ToArray ();
			}
		}
		
		
		public partial class EventStatusSort : SortNode
		{
			/// <summary>
			/// Leaves every flag at its default. CreateNode uses this constructor.
			/// </summary>
			public						EventStatusSort			()
			{
			}
			
			public						EventStatusSort			(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsItemNamed		= isnamed;
			}
			
			public						EventStatusSort			(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable		= nullable;
				IsNullWrapped	= wrapped;
				IsBool			= isbool;
				IsItemNamed		= isnamed;
			}
			
			/// <summary>
			/// Returns an EventStatusSort with default flags rather than a copy of this node.
			/// </summary>
			public override SortNode	CreateNode				()
			{
				return new EventStatusSort ();
			}
			
			public override string		Name					{ get { return "EventStatus";			} }
			public override string		Property				{ get { return "EventStatus";			} }
			/// <summary>
			/// Always null, and any assignment is ignored, as in the other nodes.
			/// </summary>
			public override SortNode	Next					{ get { return null;				} set {} }
			
			public override void		UpdateQuery<T>			(ref IEnumerable<T> Enum, out bool Suc)
			{SortNode mThenBy;
				Append<T> (ref Enum, out mThenBy, out Suc);
				
				if (mThenBy.CurrThenBy != null && Suc)
					mThenBy.CurrThenBy.UpdateQuery<T> (ref Enum, out Suc);
			}
			
			public override void		Append<T>				(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append<T> (ref Enum, null, out next, out Suc);
			}
			
			/// <summary>
			/// Orders by EventStatus read as a String, so the member must be of type String for the
			/// cast and compile below to succeed.
			/// </summary>
			public override void		Append<T>				(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				ParameterExpression
							mParam	= Provider.p == null ? Expression.Parameter  (typeof (T), "d") : Provider.p;
				// The lambda parameter comes from Provider.p when set, otherwise from a new
				// parameter named "d". The body reads EventStatus from Provider.Accessor when one
				// is set, otherwise from the item itself.
				Expression<Func<T, String>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
						Provider.Accessor == null ? (Expression) mParam :
						Provider.Accessor,		"EventStatus"
					),
					mParam) as Expression<Func<T, String>>);
					
				Func<T, 	String>
							mKeyAccessor	= (mPredicate.Compile ());
				
				if (Enum is IOrderedQueryable<T>)
				    Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
				                    	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Binds EventStatus on the caller's cac under parameter p and shares p through
			/// Provider.p for later calls.
			/// </summary>
			public override void		Append<T>				(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc	= true;
				
				next	= this;
				bool		mAsc	= (Asc != null) ? (bool)Asc : Ascending;
				Provider.p			= p;
				Expression<Func<T, String>>
							mPredicate	=
				(Expression.Lambda (
					Expression.PropertyOrField
					(
                            cac,
						"EventStatus"
					),
					new ParameterExpression[] {p}) as Expression<Func<T, String>>);
					
				Func<T, String>
							mKeyAccessor	= (mPredicate.Compile ());
				
				if (Enum is IOrderedQueryable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedQueryable<T>).ThenBy (mPredicate)
						            	: (Enum as IOrderedQueryable<T>).ThenByDescending (mPredicate);
				else if (Enum is IQueryable<T>)
					Enum	= (mAsc)	? (Enum as IQueryable<T>).OrderBy (mPredicate)
						            	: (Enum as IQueryable<T>).OrderByDescending (mPredicate);
				else if (Enum is IOrderedEnumerable<T>)
					Enum	= (mAsc)	? (Enum as IOrderedEnumerable<T>).ThenBy (mKeyAccessor)
					                	: (Enum as IOrderedEnumerable<T>).ThenByDescending (mKeyAccessor);
				else
					Enum	= (mAsc)	? (Enum as IEnumerable<T>).OrderBy (mKeyAccessor)
					                	: (Enum as IEnumerable<T>).OrderByDescending (mKeyAccessor);
			}
			
			/// <summary>
			/// Adds the EventStatus term, qualified by the table when no path has been appended and
			/// by CurrentPath otherwise.
			/// </summary>
			public override void		ToSql				(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				string	fk	= (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
				
				if (! sqlexpr.PathAppended)
				    sqlexpr.OrderExpr.Append (fk+rspecs.mapSchema("dbo")+
					                          rspecs._elq+"EventCalendar"+rspecs._erq+
					                          "."+rspecs._elq+"EventStatus"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
				else
				    sqlexpr.OrderExpr.Append (fk+sqlexpr.CurrentPath+
					                          rspecs._elq+"EventStatus"+rspecs._erq+
					                          " "+(Ascending ? "ASC" : "DESC"));
			}
		}
	}
	#endregion EventCalendarRepoBase
	
}
