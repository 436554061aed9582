/*
 * Defines the ordering nodes for ShortMessage records: the follow-up options after a ReplyToID
 * sort, the ToID column sort, and the Application_Ref, UpperRef and ShortMessageTypeRef reference
 * sorts, plus the opening of UserGroupRefSort. Each node's loadOptions fills _thenBys with the
 * nodes that may follow it. UpdateQuery calls Append to add this node's ordering, then recurses
 * into CurrThenBy. Reference nodes add no ordering themselves: they build a member-access
 * expression and pass the parameter and accessor to Next through Provider, so the column node at
 * the end of the chain sorts on a nested member. For SQL, reference nodes register joins in
 * SetRefTree and set sqlexpr.CurrentPath and PathAppended, which the column node's ToSql later
 * uses to qualify its ORDER BY term.
 */
#region updated usings
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime;
using System.Runtime.Caching;
using System.Dynamic;
using System.Linq.Expressions;


#endregion updated usings

namespace GarreLix.RDB.Data.MembershipPlus
{ 	
	#region base implementation Entity ShortMessage
	/// <summary>
	/// Summary description for 'ShortMessage'
	/// 
	/// Extracted during the build process for the entity 'ShortMessage'
	/// from domain 'MembershipPlus'
	/// </summary>
	public abstract partial class ShortMessageRepoBase : IJointSet
	{
		public partial class ReplyToIDSort : SortNode
		{
			/// <summary>
			/// Define loader for 'ReplyToIDSort' options
			/// </summary>
			protected override void loadOptions()
			{
				// Column sorts offered after ReplyToID: every ShortMessage column sort except
				// ReplyToID itself. The list order is the order in which the options are exposed.
				var list = new List<SortNode>( new SortNode[] {
					 new IDSort(false, false, false, false)
					, new CreatedDateSort(false, false, false, false)
					, new MsgTextSort(false, false, false, false)
					, new LastModifiedSort(true, true, false, false)
					, new MsgDataLastModifiedSort(true, true, false, false)
					, new MsgDataLinkSort(true, false, false, false)
					, new MsgDataMimeSort(true, false, false, false)
					, new MsgTitleSort(true, false, false, false)
					, new ApplicationIDSort(false, false, false, false)
					, new FromIDSort(false, false, false, false)
					, new TypeIDSort(false, false, false, false)
					, new GroupIDSort(true, false, false, false)
					, new ToIDSort(true, false, false, false)
				});

				// Reference sorts come after the column sorts, so navigation options follow the
				// plain columns in _thenBys.
				var _list = new List<SortNode>( new SortNode[] {
					 new Application_RefSort(false, false, false)
					, new UpperRefSort(true, false, false)
					, new ShortMessageTypeRefSort(false, false, false)
					, new UserGroupRefSort(true, false, false)
					, new User_FromIDSort(false, false, false)
					, new User_ToIDSort(true, false, false)
				});
				list.AddRange(_list);

				// For a node inside a chain, each candidate is flagged as non-top.
				if(!IsTopChain)
				{
					SortNode node;

					foreach( SortNode tmp in list)
					{ 
						node = tmp;
						node.IsTopChain = false;
					}

					// Only the first CurrTableSortBase found in the previous node's ThenBys is
					// carried over; the break stops the loop after one, so at most one node is
					// added.
					if(PrevBy != null)
					{
						// Clone & extend from prior 'ShortMessages' sort chain
						// -----------------------------------------------------

						foreach ( SortNode tmp in PrevBy.ThenBys)
						{ 
							node = tmp;

							if(node is CurrTableSortBase)
								{ list.Add(node); break; }
						}
					}
				}

				// _thenBys takes a snapshot of the assembled list; later edits to list would not
				// reach it.
				_thenBys = list.ToArray();
			}
		}

		/// <summary>
		/// Leaf sort on the ToID column. It has no Next, so it always ends a reference chain and is
		/// the node that actually adds ordering.
		/// </summary>
		public class ToIDSort : SortNode
		{
			#region Constructors & base-overrides
			public ToIDSort()
				: base()
			{ }
			
			/// <summary>
			/// The three-argument form leaves IsBool at its default; only the four-argument form
			/// sets it.
			/// </summary>
			public ToIDSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsItemNamed = isnamed;
			}
			
			public ToIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed) 
				: base()
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsBool = isbool;
				this.IsItemNamed = isnamed;
			}
					
			/// <summary>
			/// CreateNode returns a node with default flags; none of this instance's settings are
			/// carried over.
			/// </summary>
			public override SortNode CreateNode() { return new ToIDSort(); }
			#endregion Constructors & base-overrides
			
			#region Readonly members
			/// <summary>
			/// The expressions and SQL below use the literal "ToID", not these properties, so
			/// renaming here alone does not change the member being sorted on.
			/// </summary>
			public override string Name { get { return "ToID"; } }
			public override string Property { get { return "ToID"; } }
			
			/// <summary>
			/// Next always reads null and assignments are ignored. Callers see a leaf, and
			/// UpdateQuery's continuation comes only from CurrThenBy.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }
			
			// Updates query with sort info for data set exemplified with 'enum' via redefinition in derived repository.
			// The field enumerated 'enum' will be updated with ordering info pertaining to this sort token. 
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				// Append always sets nextnode to this, so nextnode is never null here. If
				// CurrThenBy is set and the append succeeded, ordering continues down the chain.
				// Example: ToID followed by CreatedDate gives OrderBy(ToID) and then
				// ThenBy(CreatedDate).
				SortNode nextnode;
				
				this.Append(ref Enum, out nextnode, out Suc);				
				if(nextnode.CurrThenBy != null && Suc)
					nextnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, (bool?)null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				
				// A null Asc falls back to this node's Ascending property, so the one-argument
				// Append always uses the node's own direction.
				bool asc = Asc != null ? (bool)Asc : this.Ascending;
				
				ParameterExpression p;
				
				// A reference node earlier in the chain may have stored its parameter here. The
				// accessor it built is rooted at that parameter, so the lambda must be built over
				// the same one to be valid.
				if (Provider.p == null)
					p = Expression.Parameter(typeof(T), "d");
				else
					p = Provider.p;
				
				// The expression form serves queryable sources so a provider can translate it. The
				// compiled delegate serves in-memory sequences.
				Expression<Func<T, String>> value_lambda;
				Func<T, String> lambda;
				
				// With no accessor the key is d.ToID on T itself. With an accessor set by a
				// reference node it becomes, for example, d.UpperRef.ToID.
				if(Provider.Accessor == null)
				{
					MemberExpression member = Expression.PropertyOrField(p, "ToID");
					value_lambda = Expression.Lambda(member, p) as Expression<Func<T, String>>;
				}
				else
				{
					MemberExpression member = Expression.PropertyOrField(Provider.Accessor, "ToID");
					value_lambda = Expression.Lambda(member, p) as Expression<Func<T, String>>;
				}
				
				lambda = value_lambda.Compile();
				
				// The ordered checks must come before the unordered ones, because an ordered
				// queryable or enumerable also matches the plainer interface. ThenBy keeps earlier
				// sort keys as primary keys, while OrderBy would discard them.
				if(Enum is IOrderedQueryable<T>)
				{
					if(asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(value_lambda);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(value_lambda);
				}
				else if(Enum is IQueryable<T>)
				{
					if(asc)
						Enum = (Enum as IQueryable<T>).OrderBy(value_lambda);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(value_lambda);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{				
					if(asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);					
				}
				else
				{
					if(asc)
						Enum = Enum.OrderBy(lambda);
					else
						Enum = Enum.OrderByDescending(lambda);
				}
			}
			
			/// <summary>
			/// Called by a reference node with the shared parameter p and accessor cac. It stores p
			/// in Provider and builds the key cac.ToID. It does not touch Provider.Accessor, which
			/// the caller has already set.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = this;
				
				bool asc = Asc != null ? (bool)Asc : this.Ascending;
							
				Provider.p = p;
				
				Expression<Func<T, String>> value_lambda = Expression.Lambda(Expression.PropertyOrField(cac, "ToID"), p) as Expression<Func<T, String>>;
				Func<T, String> lambda = value_lambda.Compile();
				
				if(Enum is IOrderedQueryable<T>)
				{
					if(asc)
						Enum = (Enum as IOrderedQueryable<T>).ThenBy(value_lambda);
					else
						Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(value_lambda);
				}
				else if(Enum is IQueryable<T>)
				{
					if(asc)
						Enum = (Enum as IQueryable<T>).OrderBy(value_lambda);
					else
						Enum = (Enum as IQueryable<T>).OrderByDescending(value_lambda);
				}
				else if(Enum is IOrderedEnumerable<T>)
				{				
					if(asc)
						Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
					else
						Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);					
				}
				else
				{
					if(asc)
						Enum = Enum.OrderBy(lambda);
					else
						Enum = Enum.OrderByDescending(lambda);
				}
			}
			#endregion Readonly members
			
			#region SQL join support

			/// <summary>
			/// Construct the ORDER BY substring to ensure that results are ordered according to sort node
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				// The separator is ", " only when OrderExpr already holds a term. With
				// PathAppended unset, the column is qualified by the mapped schema and the
				// ShortMessages table. Otherwise it uses the join alias path left by a reference
				// node. The direction comes from Ascending, not from any Asc passed to Append.
				string CRLF =sqlexpr.OrderExpr.Length > 0 ? ", " : "";

				// Use PathAppended for identifier protection scheme - refer 'PathAppended'
				//
				if(! sqlexpr.PathAppended)
					sqlexpr.OrderExpr.Append(CRLF + rspecs.mapSchema("dbo") +rspecs._elq+ "ShortMessages" +rspecs._erq+ "." +rspecs._elq+ "ToID" +rspecs._erq+ " " + (this.Ascending ? "ASC" : "DESC")); 
				else
					sqlexpr.OrderExpr.Append(CRLF + sqlexpr.CurrentPath +rspecs._elq+ "ToID" +rspecs._erq+ " " + (this.Ascending ? "ASC" : "DESC")); 
			}

			#endregion		

			/// <summary>
			/// Define loader for 'ToIDSort' options
			/// </summary>
			protected override void loadOptions()
			{
				// ToID's own options: the same set as ReplyToID's, but with ReplyToIDSort in place
				// of ToIDSort, so a column is never offered after itself.
				var list = new List<SortNode>( new SortNode[] {
					 new IDSort(false, false, false, false)
					, new CreatedDateSort(false, false, false, false)
					, new MsgTextSort(false, false, false, false)
					, new LastModifiedSort(true, true, false, false)
					, new MsgDataLastModifiedSort(true, true, false, false)
					, new MsgDataLinkSort(true, false, false, false)
					, new MsgDataMimeSort(true, false, false, false)
					, new MsgTitleSort(true, false, false, false)
					, new ApplicationIDSort(false, false, false, false)
					, new FromIDSort(false, false, false, false)
					, new TypeIDSort(false, false, false, false)
					, new GroupIDSort(true, false, false, false)
					, new ReplyToIDSort(true, false, false, false)
				});

				var _list = new List<SortNode>( new SortNode[] {
					 new Application_RefSort(false, false, false)
					, new UpperRefSort(true, false, false)
					, new ShortMessageTypeRefSort(false, false, false)
					, new UserGroupRefSort(true, false, false)
					, new User_FromIDSort(false, false, false)
					, new User_ToIDSort(true, false, false)
				});
				list.AddRange(_list);

				if(!IsTopChain)
				{
					SortNode node;

					foreach( SortNode tmp in list)
					{ 
						node = tmp;
						node.IsTopChain = false;
					}

					if(PrevBy != null)
					{
						// Clone & extend from prior 'ShortMessages' sort chain
						// -----------------------------------------------------

						foreach ( SortNode tmp in PrevBy.ThenBys)
						{ 
							node = tmp;

							if(node is CurrTableSortBase)
								{ list.Add(node); break; }
						}
					}
				}

				_thenBys = list.ToArray();
			}
		}

		/// <summary>
		/// Navigation node that follows ShortMessage.ApplicationID to Applications.ID. It sorts
		/// only through its Next node, which is chosen from the Application sort options.
		/// </summary>
		public class Application_RefSort : SortNode
		{
			/// <summary>
			/// Holds the related-entity node whose ordering this reference applies. When it is
			/// null, this reference contributes nothing.
			/// </summary>
			private SortNode _next = null;
			protected Application_RepoBase @set = null;

			#region Constructors & base-overrides
			/// <summary>
			/// Every constructor marks the node as entity access and non-top, so a reference node
			/// never heads a chain by itself.
			/// </summary>
			public Application_RefSort()
				: base()
			{
				this.IsEntityAccess = true;
				this.IsTopChain = false;
			}
			
			public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsEntityAccess = true;
				this.IsItemNamed = isnamed;
				this.IsTopChain = false;
			}
			
			public override SortNode CreateNode() { return new Application_RefSort(); }
			
			public override SortNode CreateCopy()
			{
				SortNode copy = base.CreateCopy();
				(copy as Application_RefSort).@set = @set;
				return copy;
			}
			
			#endregion Constructors & base-overrides
			#region Readonly members
			public override string Name { get { return "Application_Ref"; } }
			public override string Property { get { return "Application_Ref"; } }
			
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			// Updates query with sort info for data set exemplified with 'enum' via redefinition in derived repository.
			// The field enumerated 'enum' will be updated with ordering info pertaining to this sort token. 
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode nextnode;
				
				this.Append(ref Enum, out nextnode, out Suc);				
				// Unlike ToIDSort, Append can return a null next when no Next is set, hence the
				// extra null check before continuing with CurrThenBy.
				if(nextnode != null && nextnode.CurrThenBy != null && Suc)
					nextnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, (bool?)null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				// When Next is unset, Suc stays true and next stays null: nothing is ordered, yet
				// success is reported.
				next = null;

				if(this.Next != null)
				{
					Expression exp;
					ParameterExpression p;

					if (Provider.p == null)
						p = Expression.Parameter(typeof(T), "d");
					else
						p = Provider.p;
				
					// The accessor is either d.Application_Ref or the existing accessor extended
					// by Application_Ref. This lets the reference appear at the root or deeper in
					// a chain.
					if(Provider.Accessor == null)
					{
						exp = Expression.PropertyOrField(p, "Application_Ref");
					}
					else
					{
						exp = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
					}
					
					// Next gets the parameter and accessor both through its Provider and as
					// arguments, so its own expression-based Append and any later fallbacks agree.
					Next.Provider.p = p;
					Next.Provider.Accessor = exp;
					Next.Append(p, exp, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Nested form, used when an earlier reference node hands over its accessor. This node
			/// records the incoming values in its own Provider, then extends the accessor by one
			/// member. Example: UpperRef then Application_Ref yields d.UpperRef.Application_Ref.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;

				if(this.Next != null)
				{			
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "Application_Ref");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			#endregion Readonly members
			
			#region SQL join support

			/// <summary>
			/// Extend Join tree
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo refInfo;

				// A null CurrentRef means this is the first reference in the chain, so the join is
				// kept among the roots. Otherwise it becomes a child of the current join. The
				// lookup by MemberRef reuses an existing entry, and a new one is added only when
				// none matches, so each level holds at most one join per member.
				if(joins.CurrentRef == null)
				{ 
					// Level 2 : Add to RefRoots
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

					if(refInfo == null)
					{ 
						// The join pairs ShortMessages.ApplicationID with Applications.ID, both in
						// the mapped dbo schema.
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Applications";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						refInfo.CurrKeys_ = new string []{ "ApplicationID" };
						refInfo.MemberRef = "Application_Ref";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{ 
					// Level 3+ : Add to current.ChildRefs
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

					if(refInfo == null)
					{ 
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "Applications";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						refInfo.CurrKeys_ = new string []{ "ApplicationID" };
						refInfo.MemberRef = "Application_Ref";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				// Moving CurrentRef to this join makes the next reference node nest under it
				// instead of starting a new root.
				joins.CurrentRef = refInfo;
				
				// Use PathAppended for identifier protection scheme - refer 'PathAppended'
				//
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				// The column node checks this flag and, when it is set, prefixes its column with
				// CurrentPath instead of the schema and table name.
				sqlexpr.PathAppended = true;
			}

			#endregion

			/// <summary>
			/// Define loader for 'Application_Ref' options
			/// </summary>
			protected override void loadOptions()
			{
				// The choices for Next are the Application repository's sort options. Each token's
				// node is added and flagged non-top, since it always follows this reference.
				var prior = Data.MembershipPlus.Application_RepoBase.GetSortOptions(true);
				var list = new List<SortNode>();
				
				foreach(SortToken tk in prior)
				{
					list.Add(tk.Node);
					tk.Node.IsTopChain = false;
				}
				
				_thenBys = list.ToArray();
			}
		}
		
		/// <summary>
		/// Self-referencing navigation from a message to the message it replies to, joining
		/// ShortMessages.ReplyToID to ShortMessages.ID.
		/// </summary>
		public class UpperRefSort : SortNode
		{
			private SortNode _next = null;
			protected ShortMessageRepoBase @set = null;

			#region Constructors & base-overrides
			public UpperRefSort()
				: base()
			{
				this.IsEntityAccess = true;
				this.IsTopChain = false;
			}
			
			public UpperRefSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsEntityAccess = true;
				this.IsItemNamed = isnamed;
				this.IsTopChain = false;
			}
			
			public override SortNode CreateNode() { return new UpperRefSort(); }
			
			public override SortNode CreateCopy()
			{
				SortNode copy = base.CreateCopy();
				(copy as UpperRefSort).@set = @set;
				return copy;
			}
			#endregion Constructors & base-overrides
			
			#region Readonly members
			public override string Name { get { return "UpperRef"; } }
			public override string Property { get { return "UpperRef"; } }
			
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			// Updates query with sort info for data set exemplified with 'enum' via redefinition in derived repository.
			// The field enumerated 'enum' will be updated with ordering info pertaining to this sort token. 
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode nextnode;
				
				this.Append(ref Enum, out nextnode, out Suc);				
				// A null next, meaning no Next is set, ends the chain without touching CurrThenBy.
				if(nextnode != null && nextnode.CurrThenBy != null && Suc)
					nextnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, (bool?)null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				// With no Next this returns success and adds no ordering.
				next = null;
				
				if(this.Next != null)
				{
					Expression exp;
					ParameterExpression p;

					if (Provider.p == null)
						p = Expression.Parameter(typeof(T), "d");
					else
						p = Provider.p;

					// The key root is d.UpperRef, or the existing accessor extended by UpperRef.
					// Repeated UpperRef nodes can walk several reply levels.
					if(Provider.Accessor == null)
					{
						exp = Expression.PropertyOrField(p, "UpperRef");
					}
					else
					{
						exp = Expression.PropertyOrField(Provider.Accessor, "UpperRef");
					}
					
					Next.Provider.p = p;
					Next.Provider.Accessor = exp;
					Next.Append(p, exp, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Records the incoming accessor and extends it. Two UpperRef nodes in a row give
			/// d.UpperRef.UpperRef.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if(this.Next != null)
				{					
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UpperRef");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			#endregion Readonly members
			
			#region SQL join support

			/// <summary>
			/// Extend Join tree
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo refInfo;

				// Because the joined and current sets are both ShortMessages, MemberRef "UpperRef"
				// is what tells this join apart from other ShortMessages entries at the same
				// level.
				if(joins.CurrentRef == null)
				{ 
					// Level 2 : Add to RefRoots
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "UpperRef").SingleOrDefault();

					if(refInfo == null)
					{ 
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "ShortMessages";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						// The join pairs the current ShortMessages.ReplyToID with
						// ShortMessages.ID.
						refInfo.CurrKeys_ = new string []{ "ReplyToID" };
						refInfo.MemberRef = "UpperRef";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{ 
					// Level 3+ : Add to current.ChildRefs
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UpperRef").SingleOrDefault();

					if(refInfo == null)
					{ 
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "ShortMessages";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						refInfo.CurrKeys_ = new string []{ "ReplyToID" };
						refInfo.MemberRef = "UpperRef";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				// Later references nest under the reply-target join, so a second UpperRef becomes
				// a child of this one.
				joins.CurrentRef = refInfo;
				
				// Use PathAppended for identifier protection scheme - refer 'PathAppended'
				//
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			#endregion

			/// <summary>
			/// Define loader for 'UpperRef' options
			/// </summary>
			protected override void loadOptions()
			{
				// The options come from ShortMessage's own sort list, so every ShortMessage sort,
				// including UpperRef again, can follow this reference.
				var prior = Data.MembershipPlus.ShortMessageRepoBase.GetSortOptions(true);
				var list = new List<SortNode>();
				
				foreach(SortToken tk in prior)
				{
					list.Add(tk.Node);
					tk.Node.IsTopChain = false;
				}
				
				_thenBys = list.ToArray();
			}
		}

		/// <summary>
		/// Navigation node that follows ShortMessages.TypeID to ShortMessageTypes.ID. It orders
		/// only through its Next node.
		/// </summary>
		public class ShortMessageTypeRefSort : SortNode
		{
			private SortNode _next = null;
			protected ShortMessageTypeRepoBase @set = null;

			#region Constructors & base-overrides
			public ShortMessageTypeRefSort()
				: base()
			{
				this.IsEntityAccess = true;
				this.IsTopChain = false;
			}
			
			public ShortMessageTypeRefSort(bool nullable, bool wrapped, bool isnamed)
				: base()
			{
				this.IsNullable = nullable;
				this.IsNullWrapped = wrapped;
				this.IsEntityAccess = true;
				this.IsItemNamed = isnamed;
				this.IsTopChain = false;
			}
			
			public override SortNode CreateNode() { return new ShortMessageTypeRefSort(); }
			
			public override SortNode CreateCopy()
			{
				SortNode copy = base.CreateCopy();
				(copy as ShortMessageTypeRefSort).@set = @set;
				return copy;
			}
			
			#endregion Constructors & base-overrides
			#region Readonly members
			public override string Name { get { return "ShortMessageTypeRef"; } }
			public override string Property { get { return "ShortMessageTypeRef"; } }
			
			public override SortNode Next { get { return _next; } set { _next = value; } }
			
			// Updates query with sort info for data set exemplified with 'enum' via redefinition in derived repository.
			// The field enumerated 'enum' will be updated with ordering info pertaining to this sort token. 
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode nextnode;
				
				this.Append(ref Enum, out nextnode, out Suc);				
				// A null next means no Next is set, so no further then-by is applied.
				if(nextnode != null && nextnode.CurrThenBy != null && Suc)
					nextnode.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, (bool?)null, out next, out Suc);
			}
			
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				// Ordering is added only when a Next node exists.
				if(this.Next != null)
				{
					Expression exp;
					ParameterExpression p;

					if (Provider.p == null)
						p = Expression.Parameter(typeof(T), "d");
					else
						p = Provider.p;

					// The key root is d.ShortMessageTypeRef, or an earlier accessor extended by
					// that member.
					if(Provider.Accessor == null)
					{
						exp = Expression.PropertyOrField(p, "ShortMessageTypeRef");
					}
					else
					{
						exp = Expression.PropertyOrField(Provider.Accessor, "ShortMessageTypeRef");
					}
					
					Next.Provider.p = p;
					Next.Provider.Accessor = exp;
					Next.Append(p, exp, ref Enum, Asc, out next, out Suc);
				}
			}
			
			/// <summary>
			/// Used when this reference follows another. It saves the incoming parameter and
			/// accessor, then extends the accessor by ShortMessageTypeRef before passing it on.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				
				if(this.Next != null)
				{					
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "ShortMessageTypeRef");
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}
			#endregion Readonly members
			
			#region SQL join support

			/// <summary>
			/// Extend Join tree
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo refInfo;

				// The root or child placement follows the same rule as the other reference nodes:
				// reuse an existing join with the same MemberRef, otherwise add one.
				if(joins.CurrentRef == null)
				{ 
					// Level 2 : Add to RefRoots
					refInfo = joins.RefRoots.Where(d => d.MemberRef == "ShortMessageTypeRef").SingleOrDefault();

					if(refInfo == null)
					{ 
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "ShortMessageTypes";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						// The join pairs ShortMessages.TypeID with ShortMessageTypes.ID.
						refInfo.CurrKeys_ = new string []{ "TypeID" };
						refInfo.MemberRef = "ShortMessageTypeRef";
						joins.RefRoots.Add(refInfo);
					}
				}
				else
				{ 
					// Level 3+ : Add to current.ChildRefs
					refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "ShortMessageTypeRef").SingleOrDefault();

					if(refInfo == null)
					{ 
						refInfo = new SetRefInfo();
						refInfo.JointSetPath_ = rspecs.mapSchema("dbo");
						refInfo.JointSetName_ = "ShortMessageTypes";
						refInfo.JointKeys_ = new string []{ "ID" };
						refInfo.CurrSetPath_ = rspecs.mapSchema("dbo");
						refInfo.CurrSetName_ = "ShortMessages";
						refInfo.CurrKeys_ = new string []{ "TypeID" };
						refInfo.MemberRef = "ShortMessageTypeRef";
						joins.CurrentRef.ChildRefs.Add(refInfo);
						refInfo.ParentRef = joins.CurrentRef;
					}
				}

				// Setting CurrentRef and CurrentPath here makes the following column node qualify
				// its ORDER BY term with this join's path.
				joins.CurrentRef = refInfo;
				
				// Use PathAppended for identifier protection scheme - refer 'PathAppended'
				//
				sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			#endregion

			/// <summary>
			/// Define loader for 'ShortMessageTypeRef' options
			/// </summary>
			protected override void loadOptions()
			{
				// Next is chosen from the ShortMessageType repository's sort options, each flagged
				// non-top.
				var prior = Data.MembershipPlus.ShortMessageTypeRepoBase.GetSortOptions(true);
				var list = new List<SortNode>();
				
				foreach(SortToken tk in prior)
				{
					list.Add(tk.Node);
					tk.Node.IsTopChain = false;
				}
				
				_thenBys = list.ToArray();
			}
		}

		public partial class UserGroupRefSort : SortNode
		{
			/// <summary>
			/// Holds the node applied through this reference. It stays null until a Next is
			/// assigned.
			/// </summary>
			private SortNode _next = null;
			protected UserGroupRepoBase @set = null;

			#region Constructors & base-overrides
			/// <summary>
			/// Like the other reference sorts, it starts as entity access and non-top.
			/// </summary>
			public UserGroupRefSort()
				: base()
			{
				this.IsEntityAccess = true;
				this.IsTopChain = false;
			}
			#endregion Constructors & base-overrides
		}
	}		
	#endregion base implementation Entity ShortMessage
}
