/*
 * Declares a text-search contract nested in the user-detail repository, plus two sort nodes that
 * follow a user detail's references to its application and to its user. Each node's ToSql finds or
 * adds a join descriptor in the SetRefTree, makes it current and sets the SQL column prefix, so
 * the next node in the chain sorts on the joined set. loadOptions fills the then-by choices from
 * the referenced repository's sort options. UserRefSort also builds LINQ member-access
 * expressions, extending the accessor by UserRef and handing it to Next, which does the ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Caching;

using GarreLix.RDB.Data.MembershipPlus;
using GarreLix;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class UserDetailRepoBase: IJointSet
	{
		
		/// <summary>
		/// Text search over stored entries: all hits, the first number hits, or one page of
		/// pagesize hits; a parser can be attached and the cache cleared.
		/// </summary>
		public interface ITextIndexProvider
		{
			List<string> SearchAll(CallContext cntx, string query);
		
			List<string> SearchFirst(CallContext cntx, string query, int number);
		
			List<string> SearchBlock(CallContext cntx, string query, int ipage, int pagesize);
		
			void ClearCache();	
		
			DataParserBase Parser { get; set; }
		}
		
		public partial class Application_RefSort : SortNode
		{
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo cref;
				
				// With no current reference the join starts at UserDetails as a root; otherwise it
				// nests under the current reference, so chained sorts build a multi-step path.
				if (joins.CurrentRef == null)
				{
					// An existing descriptor with the same MemberRef is reused, so repeated sorts
					// on this reference share one join instead of adding a duplicate.
					cref = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if (cref == null)
					{
						cref = new SetRefInfo();
						// Joins UserDetails.ApplicationID to Applications.ID, with the schema name
						// passed through rspecs.mapSchema.
						cref.JointSetPath_ = rspecs.mapSchema("dbo");
						cref.JointSetName_ = "Applications";
						cref.JointKeys_ = new string[]{"ID"};
						cref.CurrSetPath_ = rspecs.mapSchema("dbo");
						cref.CurrSetName_ = "UserDetails";
						cref.CurrKeys_ = new string[]{"ApplicationID"};
						cref.MemberRef = "Application_Ref";
						
						joins.RefRoots.Add(cref);
					}
				} else
				{
					cref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if (cref == null)
					{
						cref = new SetRefInfo();
						cref.JointSetPath_ = rspecs.mapSchema("dbo");
						cref.JointSetName_ = "Applications";
						cref.JointKeys_ = new string[]{"ID"};
						cref.CurrSetPath_ = rspecs.mapSchema("dbo");
						cref.CurrSetName_ = "UserDetails";
						cref.CurrKeys_ = new string[]{"ApplicationID"};
						cref.MemberRef = "Application_Ref";
						
						joins.CurrentRef.ChildRefs.Add(cref);
						// Links the new child back to its parent so the tree can be walked upward
						// from it.
						cref.ParentRef = joins.CurrentRef;
					}
				}
				
				// Making cref current lets a following node's ToSql nest under it; the "_"-joined
				// path plus a trailing dot becomes the column prefix.
				joins.CurrentRef = cref;
				sqlexpr.CurrentPath = cref.GetRefPath("_") + "."; sqlexpr.PathAppended = true;
			}
			
			protected override void loadOptions()
			{
				var src = Application_RepoBase.GetSortOptions(true);
				var les = new List<SortNode>();
				foreach (var sn in src)
				{
					les.Add(sn.Node);
					// Marks the borrowed nodes as continuations rather than chain starts.
					sn.Node.IsTopChain = false;
				}
				_thenBys = les.ToArray();
			}
		}
		
		public class UserRefSort : SortNode
		{
			private SortNode _next = null;
			

			protected UserRepoBase set = null;
			
			public UserRefSort() : base()
			{
				IsEntityAccess = true;
				IsTopChain = false;
			}
			
			public UserRefSort(bool nullable, bool wrapped, bool isnamed) : base()
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsEntityAccess = true;
				IsItemNamed = isnamed;
				IsTopChain = false;
			}
			
			public override SortNode CreateNode()
			{
				return new UserRefSort();
			}

			
			public override SortNode CreateCopy()
			{
				// The repository reference is carried onto the copy.
				var node = base.CreateCopy();
				
				(node as UserRefSort).set = set;
				return node;
			}

			

			public override string Name
			{
				get
				{
					return "UserRef";
				}
			}

			public override string Property
			{
				get
				{
					return "UserRef";
				}
			}

			

			public override SortNode Next
			{
				get
				{
					return this._next;
				}
				set
				{
					this._next = value;
				}
			}

			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode next;
				
				Append(ref Enum, out next, out Suc);
				// A then-by is applied only when Append succeeded and returned a node that has
				// one, and it recurses the same way.
				if (next != null && next.CurrThenBy != null && Suc) next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
		
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				// With no Next node there is nothing to sort on, so the sequence is left as is and
				// Suc stays true.
				if (Next != null)
				{
					// Reuses the provider's parameter if one is set, else makes a new one named
					// "d"; with no accessor the result is d.UserRef, otherwise Accessor.UserRef.
					ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
					Expression exp = Provider.Accessor == null ? Expression.PropertyOrField(p, "UserRef") : Expression.PropertyOrField(Provider.Accessor, "UserRef");
			
					Next.Provider.p = p;
					Next.Provider.Accessor = exp;
					Next.Append<T>(p, exp, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Mid-chain form: records the incoming parameter and accessor, then extends the
			/// accessor, so d.X becomes d.X.UserRef before Next adds its own member.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				if (this.Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UserRef");
					
					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}

			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo cref;
				
				if (joins.CurrentRef == null)
				{
					// Same find-or-add as in Application_RefSort, here joining UserDetails.UserID
					// to Users.ID.
					cref = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
					if (cref == null)
					{
						cref = new SetRefInfo();
						cref.JointSetPath_ = rspecs.mapSchema("dbo");
						cref.JointSetName_ = "Users";
						cref.JointKeys_ = new string[]{"ID"};
						cref.CurrSetPath_ = rspecs.mapSchema("dbo");
						cref.CurrSetName_ = "UserDetails";
						cref.CurrKeys_ = new string[]{"UserID"};
						cref.MemberRef = "UserRef";
						
						joins.RefRoots.Add(cref);
					}
				} else
				{
					cref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
					if (cref == null)
					{
						cref = new SetRefInfo();
						cref.JointSetPath_ = rspecs.mapSchema("dbo");
						cref.JointSetName_ = "Users";
						cref.JointKeys_ = new string[]{"ID"};
						cref.CurrSetPath_ = rspecs.mapSchema("dbo");
						cref.CurrSetName_ = "UserDetails";
						cref.CurrKeys_ = new string[]{"UserID"};
						cref.MemberRef = "UserRef";
						
						joins.CurrentRef.ChildRefs.Add(cref);
						cref.ParentRef = joins.CurrentRef;
					}
				}
				
				joins.CurrentRef = cref;
				sqlexpr.CurrentPath = cref.GetRefPath("_") + "."; sqlexpr.PathAppended = true;
			}

			protected override void loadOptions()
			{
				// Then-by choices come from the user repository's sort options.
				var src = UserRepoBase.GetSortOptions(true);
				var les = new List<SortNode>();
				foreach (var sn in src)
				{
					les.Add(sn.Node);
					sn.Node.IsTopChain = false;
				}
				_thenBys = les.ToArray();
			}
		}
	}
}
