/*
 * Three sort nodes let a sort on user profiles go through a related entity: the profile's type,
 * its user or its Application_Ref. Each node adds its member to a chain of expressions and passes
 * that chain to its Next node, which builds the actual key. Each node and its Next share the
 * parameter and accessor through Provider. For SQL, ToSql finds or adds this reference's join in a
 * SetRefTree, makes it the current reference and sets the path prefix, so columns named later are
 * qualified by that join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserProfileRepoBase : IJointSet
    {
		#region Members and Self IoC

		/// <summary>
		/// A navigation step for sorting profiles by a field of their UserProfileTypeRef entity; it
		/// only builds an ordering when Next is set.
		/// </summary>
		public class UserProfileTypeRefSort : SortNode
		{
			private SortNode _next = null;
			protected UserProfileTypeRepoBase set = null;

			#region SortNode Members

			public UserProfileTypeRefSort()
			{
				IsEntityAccess = true;
				IsTopChain = false;
			}
			
			/// <summary>
			/// Same as the default constructor, but also records whether the step is nullable,
			/// null-wrapped or item-named.
			/// </summary>
			public UserProfileTypeRefSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsEntityAccess = true;
				IsItemNamed = isnamed;
				IsTopChain = false;
			}

			public override SortNode CreateNode()
			{
				return new UserProfileTypeRefSort();
			}

			/// <summary>
			/// The base copy is cast back to this type so that the set field goes with the copy.
			/// </summary>
			public override SortNode CreateCopy()
			{
				var copy = base.CreateCopy();
				(copy as UserProfileTypeRefSort).set = set;
				return copy;
			}

			public override string Name
			{
				get { return "UserProfileTypeRef"; }
			}

			public override string Property
			{ 
				get{ return "UserProfileTypeRef"; }
			}
			
			public override SortNode Next
			{
				get { return _next; }

				set { _next = value; }
			}

			/// <summary>
			/// Applies this step and the chain behind it, then runs the then-by sort that the
			/// returned node carries, but only when that node exists, has a CurrThenBy and the
			/// first pass succeeded.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode currSort;
				Append(ref Enum, out currSort, out Suc);
				if (currSort != null && currSort.CurrThenBy != null && Suc)
				{
					currSort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			/// <summary>
			/// Passes a null Asc, so the sort direction is left for the nodes down the chain to
			/// pick.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Entry point when this node starts the chain. With no Next, Suc stays true, next is
			/// null and Enum is left as it was.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				ParameterExpression p;
				Expression access;
				if (Next != null)
				{
					// A parameter already on Provider is reused, so the whole chain reads one
					// lambda parameter; otherwise a new one named d of type T is made.
					if (Provider.p == null)
						p = Expression.Parameter(typeof (T), "d");
					else
						p = Provider.p;
					// With no accessor yet, access is d.UserProfileTypeRef; if the accessor is
					// d.X, it becomes d.X.UserProfileTypeRef.
					if (Provider.Accessor == null)
						access = Expression.PropertyOrField(p as Expression, "UserProfileTypeRef");
					else
						access = Expression.PropertyOrField(Provider.Accessor, "UserProfileTypeRef");

					// Next receives the same parameter and the extended accessor before its
					// Append, so it builds its key on top of this path.
					Next.Provider.p = p;
					Next.Provider.Accessor = access;
					Next.Append(p, access, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Used when a node ahead of this one has already built the path in cac. This node
			/// stores the incoming path, extends it by one member and forwards it.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc,
			                               out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;

				if (Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UserProfileTypeRef");

					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Records the join from UserProfiles.TypeID to UserProfileTypes.ID in the join tree,
			/// so a sort via this reference gets a join to order by.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo foundroot;
				// With no current reference, the join hangs at the tree root; otherwise it hangs
				// as a child of the current reference.
				if(joins.CurrentRef == null)
				{
					// Reuses an existing entry with the same MemberRef, so a second sort over this
					// reference adds no second join. SingleOrDefault throws if more than one entry
					// matches.
					foundroot = joins.RefRoots
						.Where(d => d.MemberRef == "UserProfileTypeRef")
						.SingleOrDefault();
					if(foundroot == null)
					{
						foundroot = new SetRefInfo()
							{
								JointSetPath_ = rspecs.mapSchema("dbo"),
								JointSetName_ = "UserProfileTypes",
								JointKeys_ = new string[]{"ID"},
								CurrSetPath_ = rspecs.mapSchema("dbo"),
								CurrSetName_ = "UserProfiles",
								CurrKeys_ = new string[]{"TypeID"},
								MemberRef = "UserProfileTypeRef"
						};
						joins.RefRoots.Add(foundroot);
					}
				}
				else
				{
					foundroot = joins.CurrentRef.ChildRefs
						.Where(d => d.MemberRef == "UserProfileTypeRef")
						.SingleOrDefault();
					if(foundroot == null)
					{
						foundroot = new SetRefInfo()
							{
								JointSetPath_ = rspecs.mapSchema("dbo"),
								JointSetName_ = "UserProfileTypes",
								JointKeys_ = new string[]{"ID"},
								CurrSetPath_ = rspecs.mapSchema("dbo"),
								CurrSetName_ = "UserProfiles",
								CurrKeys_ = new string[]{"TypeID"},
								MemberRef = "UserProfileTypeRef"
						};
						joins.CurrentRef.ChildRefs.Add(foundroot);
						// The parent link lets the path of this child be traced up through the
						// references before it.
						foundroot.ParentRef = joins.CurrentRef;
					}
				}
				// Moving CurrentRef here means the next node's ToSql hangs its own joins under
				// this one.
				joins.CurrentRef = foundroot;
				// The prefix comes from this reference's path with a trailing dot, and
				// PathAppended marks that it is in place.
				sqlexpr.CurrentPath = foundroot.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}
			#endregion
			
			/// <summary>
			/// Fills the then-by choices from the sort options of the profile-type repository. Each
			/// node is marked as not top-of-chain, since it is reached through this reference.
			/// </summary>
			protected override void loadOptions()
			{
				var tks = UserProfileTypeRepoBase.GetSortOptions(true);
				List<SortNode> refs = new List<SortNode>();
				foreach (SortToken t in tks)
				{
					refs.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = refs.ToArray();
			}
		}

		/// <summary>
		/// A navigation step for sorting profiles by a field of their UserRef entity; it works like
		/// the type step but goes through the UserRef member.
		/// </summary>
		public class UserRefSort : SortNode
		{
			private SortNode _next = null;
			protected UserRepoBase set = null;

			#region SortNode Members

			public UserRefSort()
			{
				IsEntityAccess = true;
				IsTopChain = false;
			}
			
			public UserRefSort(bool nullable, bool wrapped, bool isnamed)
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
				var copy = base.CreateCopy();
				(copy as UserRefSort).set = set;
				return copy;
			}

			public override string Name
			{
				get { return "UserRef"; }
			}

			public override string Property
			{ 
				get{ return "UserRef"; }
			}
			
			public override SortNode Next
			{
				get { return _next; }

				set { _next = value; }
			}

			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode currSort;
				Append(ref Enum, out currSort, out Suc);
				if (currSort != null && currSort.CurrThenBy != null && Suc)
				{
					currSort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// As with the type step, access becomes d.UserRef, or Accessor.UserRef when a path
			/// already exists, and Next builds on it.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				ParameterExpression p;
				Expression access;
				if (Next != null)
				{
					if (Provider.p == null)
						p = Expression.Parameter(typeof (T), "d");
					else
						p = Provider.p;
					if (Provider.Accessor == null)
						access = Expression.PropertyOrField(p as Expression, "UserRef");
					else
						access = Expression.PropertyOrField(Provider.Accessor, "UserRef");

					Next.Provider.p = p;
					Next.Provider.Accessor = access;
					Next.Append(p, access, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Stores the incoming path, extends it with UserRef and passes the result to Next.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc,
			                               out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;

				if (Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "UserRef");

					Next.Provider.p = p;
					Next.Provider.Accessor = cac;
					Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Joins UserProfiles.UserID to Users.ID, reusing an entry with MemberRef UserRef at
			/// the same level if one exists.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo foundroot;
				if(joins.CurrentRef == null)
				{
					foundroot = joins.RefRoots
						.Where(d => d.MemberRef == "UserRef")
						.SingleOrDefault();
					if(foundroot == null)
					{
						foundroot = new SetRefInfo()
							{
								JointSetPath_ = rspecs.mapSchema("dbo"),
								JointSetName_ = "Users",
								JointKeys_ = new string[]{"ID"},
								CurrSetPath_ = rspecs.mapSchema("dbo"),
								CurrSetName_ = "UserProfiles",
								CurrKeys_ = new string[]{"UserID"},
								MemberRef = "UserRef"
						};
						joins.RefRoots.Add(foundroot);
					}
				}
				else
				{
					foundroot = joins.CurrentRef.ChildRefs
						.Where(d => d.MemberRef == "UserRef")
						.SingleOrDefault();
					if(foundroot == null)
					{
						foundroot = new SetRefInfo()
							{
								JointSetPath_ = rspecs.mapSchema("dbo"),
								JointSetName_ = "Users",
								JointKeys_ = new string[]{"ID"},
								CurrSetPath_ = rspecs.mapSchema("dbo"),
								CurrSetName_ = "UserProfiles",
								CurrKeys_ = new string[]{"UserID"},
								MemberRef = "UserRef"
						};
						joins.CurrentRef.ChildRefs.Add(foundroot);
						foundroot.ParentRef = joins.CurrentRef;
					}
				}
				// This join becomes the current reference, and the column prefix follows from its
				// path.
				joins.CurrentRef = foundroot;
				sqlexpr.CurrentPath = foundroot.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}
			#endregion
			
			/// <summary>
			/// The then-by options come from the user repository's sort options, each marked as not
			/// top-of-chain.
			/// </summary>
			protected override void loadOptions()
			{
				var tks = UserRepoBase.GetSortOptions(true);
				List<SortNode> refs = new List<SortNode>();
				foreach (SortToken t in tks)
				{
					refs.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				_thenBys = refs.ToArray();
			}
		}

		public partial class Application_RefSort : SortNode
		{
			#region SortNode Members

			/// <summary>
			/// Runs the chain, then the then-by sort of the returned node when the first pass
			/// succeeded.
			/// </summary>
			public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
			{
				SortNode currSort;
				this.Append(ref Enum, out currSort, out Suc);
				if (currSort != null && currSort.CurrThenBy != null && Suc)
				{
					currSort.CurrThenBy.UpdateQuery(ref Enum, out Suc);
				}
			}

			public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{
				this.Append(ref Enum, null, out next, out Suc);
			}

			/// <summary>
			/// Starts the expression chain at a reused or new parameter d and extends it with
			/// Application_Ref; nothing is applied when Next is null.
			/// </summary>
			public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;
				ParameterExpression p;
				Expression access;
				if (this.Next != null)
				{
					if (Provider.p == null)
					{
						p = Expression.Parameter(typeof (T), "d");
					}
					else
					{
						p = Provider.p;
					}

					if (Provider.Accessor == null)
					{
						access = Expression.PropertyOrField(p, "Application_Ref");
					}
					else
					{
						access = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
					}

					this.Next.Provider.p = p;
					this.Next.Provider.Accessor = access;
					this.Next.Append(p, access, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Continues a path built by earlier nodes by one Application_Ref member, after storing
			/// the incoming path on Provider.
			/// </summary>
			public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc,
				out SortNode next, out bool Suc)
			{
				Suc = true;
				next = null;

				if (this.Next != null)
				{
					Provider.p = p;
					Provider.Accessor = cac;
					cac = Expression.PropertyOrField(cac, "Application_Ref");
					this.Next.Provider.p = p;
					this.Next.Provider.Accessor = cac;
					this.Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
				}
			}

			/// <summary>
			/// Joins UserProfiles.ApplicationID to Applications.ID, under the root when no
			/// reference is current, or else under the current one. An existing entry is reused.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{
				SetRefInfo foundroot;
				if (joins.CurrentRef == null)
				{
					foundroot = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if (foundroot == null)
					{
						foundroot = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "Applications",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserProfiles",
							CurrKeys_ = new string[] {"ApplicationID"},
							MemberRef = "Application_Ref"
						};
						joins.RefRoots.Add(foundroot);
					}

				}
				else
				{
					foundroot = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
					if (foundroot == null)
					{
						foundroot = new SetRefInfo()
						{
							JointSetPath_ = rspecs.mapSchema("dbo"),
							JointSetName_ = "Applications",
							JointKeys_ = new string[] {"ID"},
							CurrSetPath_ = rspecs.mapSchema("dbo"),
							CurrSetName_ = "UserProfiles",
							CurrKeys_ = new string[] {"ApplicationID"},
							MemberRef = "Application_Ref"
						};
						joins.CurrentRef.ChildRefs.Add(foundroot);
						foundroot.ParentRef = joins.CurrentRef;
					}
				}
				// Later nodes resolve their joins and columns from this reference onward.
				joins.CurrentRef = foundroot;
				sqlexpr.CurrentPath = foundroot.GetRefPath("_") + ".";
				sqlexpr.PathAppended = true;
			}

			#endregion

			/// <summary>
			/// The then-by options come from the application repository's sort options, marked as
			/// reached through this reference and not as a top chain.
			/// </summary>
			protected override void loadOptions()
			{
				var tks = Application_RepoBase.GetSortOptions(true);
				List<SortNode> refs = new List<SortNode>();
				foreach (SortToken t in tks)
				{
					refs.Add(t.Node);
					t.Node.IsTopChain = false;
				}
				this._thenBys = refs.ToArray();
			}
		}
		#endregion	
    }
}
