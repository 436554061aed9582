/*
 * Sorts user associations by a field of the user they point to through ToUserID. The node holds no
 * sort key of its own: it is one navigation step in a chain, and the ordering comes from the User
 * sort node set as Next. For in-memory sorting, Append builds the member path d.User_ToUserID, or
 * extends an outer path by that step, and hands parameter and accessor to Next through its
 * Provider. For SQL, ToSql finds or adds the join from UserAssociations.ToUserID to Users.ID in
 * the shared SetRefTree and moves CurrentRef onto it, so the next node writes columns under that
 * join. loadOptions offers the User sort options as possible next nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAssociationRepoBase : IJointSet
    {
        public partial class User_ToUserIDSort : SortNode
        {

            public override SortNode CreateNode()
            {
                return (SortNode)new User_ToUserIDSort();
            }

            public override SortNode CreateCopy()
            {
                SortNode nde = base.CreateCopy();

                (nde as User_ToUserIDSort).set = set;

                return nde;
            }

            public override string Name
            {
                get { return "User_ToUserID"; }
            }

            public override string Property
            {
                get { return "User_ToUserID"; }
            }

            public override SortNode Next
            {
                get
                {
                    return _next;
                }
                set
                {
                    _next = value;
                }
            }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode nextpre = null;

                // Append walks the chain down to the node that sorts. If it reports success and
                // that node has a secondary ordering in CurrThenBy, the secondary is applied to
                // the already ordered sequence.
                Append<T>(ref Enum, out nextpre, out Suc);

                if (nextpre != null && nextpre.CurrThenBy != null && Suc)
                    nextpre.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc,out SortNode next, out bool Suc)
            {
                next = null;
                Suc = true;

                // Without Next there is nothing to sort by. The sequence is left as it is, Suc
                // stays true and next stays null.
                if (Next != null)
                {
                    // Reuses the parameter and accessor an outer node left in Provider. So a chain
                    // that starts from a parent entity yields d.X.User_ToUserID rather than a
                    // fresh d.User_ToUserID.
                    ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                    Expression cac;

                    if (Provider.Accessor == null)
                        cac = Expression.PropertyOrField(p, "User_ToUserID");
                    else
                        cac = Expression.PropertyOrField(Provider.Accessor, "User_ToUserID");

                    // Next reads its parameter and accessor from its Provider, so these must be
                    // set before the call.
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                next = null;
                Suc = true;

                if (Next != null)
                {
                    // Records the incoming path on this node too, then extends it by one step
                    // before passing it on.
                    Provider.p = p;
                    Provider.Accessor = cac;

                    cac = Expression.PropertyOrField(cac, "User_ToUserID");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jnt = null;

                if (joins.CurrentRef == null)
                {
                    // At the top level the join is looked up among the roots. SingleOrDefault
                    // throws if two roots share the member name; adding only when none is found
                    // keeps that from happening through this method.
                    jnt = joins.RefRoots
                        .Where(d => d.MemberRef == "User_ToUserID")
                                .SingleOrDefault();

                    if (jnt == null)
                    {
                        jnt = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ =  "Users",
                            JointKeys_ = new string[]{"ID"},
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[]{"ToUserID"},
                            MemberRef = "User_ToUserID"
                        };

                        joins.RefRoots.Add(jnt);
                    }
                }
                else
                {
                    // Under an earlier join, the child is looked up and added there. It is linked
                    // back through ParentRef.
                    jnt = joins.CurrentRef.ChildRefs
                        .Where(d => d.MemberRef == "User_ToUserID")
                                .SingleOrDefault();

                    if (jnt == null)
                    {
                        jnt = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ =  "Users",
                            JointKeys_ = new string[]{"ID"},
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[]{"ToUserID"},
                            MemberRef = "User_ToUserID"
                        };

                        joins.CurrentRef.ChildRefs.Add(jnt);
                        jnt.ParentRef = joins.CurrentRef;
                    }
                }

                // Moving CurrentRef makes any later node in the chain attach its joins beneath
                // this one.
                joins.CurrentRef = jnt;

                // The column prefix for the following node is this join's path, joined with "_"
                // and ending in a dot.
                sqlexpr.CurrentPath = jnt.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            protected override void loadOptions()
            {
                var subset = UserRepoBase.GetSortOptions(true);

                List<SortNode> nodes = new List<SortNode>();
                
                foreach(SortToken tkn in subset)
                {
                    nodes.Add(tkn.Node);
                    // Marks each offered User node as not heading a chain, since it can only
                    // follow this step. This changes the node objects held by the returned tokens.
                    tkn.Node.IsTopChain = false;
                }

                _thenBys = nodes.ToArray();
            }
        }
    }
}
