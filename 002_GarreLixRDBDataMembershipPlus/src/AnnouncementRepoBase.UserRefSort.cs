/*
 * Lets a sort chain on announcements pass through the user referenced by UserRef, so the node
 * after it can sort on that user's properties. The Append overloads build an in-memory member
 * access ending in .UserRef and hand it, with the lambda parameter, to Next. ToSql records the
 * join from Announcements.CreatedUserID to Users.ID in the shared SetRefTree and moves the tree's
 * current position onto it. loadOptions offers the user sort options as the nodes that may follow
 * this one.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Web.Script.Serialization;

using System.Linq.Expressions;

using System.Data;

using System.Web.Configuration;
using System.Data.Common;
using System.Resources;
using System.Security;
using System.Web.UI;

namespace GarreLix.RDB.Data.MembershipPlus
{  
    public abstract partial class AnnouncementRepoBase : IJointSet
    {
                
        public partial class UserRefSort : SortNode
        {
            /// <summary>
            /// Used when this node heads a chain; with no Next node it only reports success and
            /// leaves Enum as it was.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true; 
                next = null;

                if (Next != null)
                {
                    Expression acc;
                    // Reuse the provider's parameter if one is set, else start a new one named d
                    // of type T.
                    ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                    // Without an accessor the chain starts at the parameter, giving d.UserRef.
                    acc = Provider.Accessor == null ? Expression.PropertyOrField(p, "UserRef") : Expression.PropertyOrField(Provider.Accessor, "UserRef");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = acc;
                    Next.Append<T>(p, acc, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Called when an earlier node has already built cac: for example, d.X is stored on
            /// this node's provider and d.X.UserRef is passed on to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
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
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }                
            }

            /// <summary>
            /// Finds or adds the UserRef join under the tree's current position, so repeated sorts
            /// through UserRef reuse one join; SingleOrDefault throws if two entries match.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo currentColl;
                if (joins.CurrentRef == null)
                {
                    currentColl = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (currentColl == null)
                    {
                        currentColl = new SetRefInfo
                            {
                                
				JointSetPath_ = rspecs.mapSchema("dbo"),
				JointSetName_ = "Users",
				JointKeys_ = new string[] { "ID"},
				CurrSetPath_ = rspecs.mapSchema("dbo"),
				CurrSetName_ = "Announcements",
				CurrKeys_ = new string[] { "CreatedUserID"},
				MemberRef = "UserRef"
			
                            };

                        joins.RefRoots.Add(currentColl);
                    }
                }
                else
                {
                    currentColl = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (currentColl == null)
                    {
                        currentColl = new SetRefInfo
                            {
				JointSetPath_ = rspecs.mapSchema("dbo"),
				JointSetName_ = "Users",
				JointKeys_ = new string[] { "ID"},
				CurrSetPath_ = rspecs.mapSchema("dbo"),
				CurrSetName_ = "Announcements",
				CurrKeys_ = new string[] { "CreatedUserID"},
				MemberRef = "UserRef"
			
                            };

			    joins.CurrentRef.ChildRefs.Add(currentColl);
                            currentColl.ParentRef = joins.CurrentRef;
                    }
                }

                // Later nodes nest their joins under this one and take its path as their column
                // prefix.
                joins.CurrentRef = currentColl;
                sqlexpr.CurrentPath = currentColl.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// The user options are marked as not heading a chain, since they only follow this one.
            /// </summary>
            protected override void loadOptions()
            {
                var sortopts = UserRepoBase.GetSortOptions(true);
                var list = new List<SortNode>();

                foreach (var u in sortopts)
                {
                    list.Add(u.Node);
                    u.Node.IsTopChain = false;
                }

                _thenBys = list.ToArray();
            }
        }
    }
}
