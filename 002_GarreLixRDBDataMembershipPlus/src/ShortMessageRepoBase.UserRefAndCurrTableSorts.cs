/*
 * Defines the sort nodes that let a ShortMessage sort key step into a related entity: its user
 * group through GroupID, its sending user through FromID and its receiving user through ToID, plus
 * a node that steps back to the ShortMessages table itself. For in-memory LINQ sorting, each
 * navigation node extends a shared member-access expression by one property and hands it to its
 * Next node, which ends the path and applies the ordering. For SQL, ToSql records or reuses a join
 * in a SetRefTree and sets the column prefix on the SqlQueryExpr. Each navigation node's
 * loadOptions fills its then-by choices from the related repository's sort options.
 */
#pragma warning disable 1591

using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus {
	
	
	/// <summary>
	/// <para> Entity:		ShortMessage </para>
	/// <para> Schema:		dbo </para>
	/// <para> Table:		ShortMessages </para>
	/// <para> Data Access: <c> ShortMessageRepo, ShortMessageSet </c> </para>
	/// </summary>
    public abstract partial class ShortMessageRepoBase : GarreLix.RDB.Data.MembershipPlus.IJointSet {

        #region Sorts

        public partial class UserGroupRefSort : SortNode {

            /// <summary>
            /// Sets the same flags as the parameterless constructor and adds the nullability,
            /// null-wrapping and item-naming choices from the caller; IsTopChain is false because
            /// this node always comes after the start of a sort chain.
            /// </summary>
            public UserGroupRefSort(bool nullable, bool wrapped, bool isnamed) : this() {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }

            /// <summary>
            /// Returns a fresh node of this exact type, so code that works only with SortNode can
            /// still make nodes of the right kind.
            /// </summary>
            public override SortNode CreateNode() {
                return new ShortMessageRepoBase.UserGroupRefSort();
            }

            /// <summary>
            /// Keeps the base copy logic and then carries over the set field, which the base copy
            /// does not set; the `as` cast gives null, and the next line throws, if the base
            /// returns a different type.
            /// </summary>
            public override SortNode CreateCopy() {
                var newNode = (base.CreateCopy() as ShortMessageRepoBase.UserGroupRefSort);
                newNode.set = this.@set;
                return newNode;
            }

            /// <summary>
            /// Name and Property are both the navigation property that LINQ member access uses and
            /// that ToSql matches as MemberRef.
            /// </summary>
            public override string Name {
                get {
                    return @"UserGroupRef";
                }
            }

            public override string Property {
                get {
                    return @"UserGroupRef";
                }
            }

            public override SortNode Next {
                get {
                    return _next;
                }
                set {
                    _next = value;
                }
            }

            /// <summary>
            /// Entry point for in-memory sorting: Append builds and applies this step, then, only
            /// when the chain reports a next node that has a current then-by sort and the step
            /// succeeded, the then-by node continues ordering the same Enum.
            /// </summary>
            public override void UpdateQuery<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                // The double negation reduces to next != null && next.CurrThenBy != null && Suc; a
                // chain that stops here, or a failed step, ends the sort without error.
                if (!(!(next != null) || next.CurrThenBy == null) && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            /// <summary>
            /// Passing null for Asc leaves the sort direction to the node that finally applies the
            /// ordering.
            /// </summary>
            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Starts a navigation path at the top of the chain. Suc starts true and next starts
            /// null, so with no Next node the call does nothing and reports success.
            /// </summary>
            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    // Reuses a parameter already held by the Provider, so that all steps of one
                    // lambda share one parameter; otherwise it makes a new parameter of the
                    // element type T named d.
                    System.Linq.Expressions.ParameterExpression p =
                        Provider.p == null ? global::System.Linq.Expressions.Expression.Parameter(typeof(T), @"d") : Provider.p;

                    System.Linq.Expressions.Expression exparam;

                    // With no accessor yet, the path starts at the element (d.UserGroupRef); with
                    // one, this step is added to the end of it, e.g. an accessor d.X gives
                    // d.X.UserGroupRef.
                    if (Provider.Accessor == null) {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(p, @"UserGroupRef");
                    } else {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, @"UserGroupRef");
                    }

                    // The next node gets the same parameter and the lengthened path in its
                    // Provider before the call, so it can build further on them.
                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = exparam;

                    (this.Next as SortNode).Append(p, exparam, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Continues a path begun by an earlier node: p is the lambda parameter and cac the
            /// member access built so far.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    // Stores the incoming path as this node's own state before extending it, so
                    // this node's Provider shows where the path stood when it reached this node.
                    Provider.p = p;
                    Provider.Accessor = cac;

                    // Adds this step to the path, e.g. d.Something becomes
                    // d.Something.UserGroupRef; PropertyOrField throws if the type of cac has no
                    // member of that name.
                    cac = global::System.Linq.Expressions.Expression.PropertyOrField(cac, @"UserGroupRef");

                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;

                    (this.Next as SortNode).Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Turns this step into a join for SQL generation. Joins are kept as a tree: with no
            /// current join this one is a root, otherwise it is a child of the current join, and
            /// matching by MemberRef means the same navigation is joined once per parent.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo ri;
                if (joins.CurrentRef == null) {
                    // SingleOrDefault gives null when no root has this MemberRef and throws if
                    // more than one has it, so there must be at most one entry per MemberRef at
                    // each level.
                    ri = joins.RefRoots.Where(d => d.MemberRef == @"UserGroupRef").SingleOrDefault();
                    if (ri == null) {
                        // Joins UserGroups.ID in the mapped dbo schema to ShortMessages.GroupID;
                        // the key arrays pair columns by position, one key each here.
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"UserGroups",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"GroupID" },
                            MemberRef = @"UserGroupRef"
                        };
                        joins.RefRoots.Add(ri);
                    }
                } else {
                    // Same lookup as for roots, but only among the children of the current join,
                    // so the same navigation under different parents gives separate joins.
                    ri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == @"UserGroupRef").SingleOrDefault();
                    if (ri == null) {
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"UserGroups",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"GroupID" },
                            MemberRef = @"UserGroupRef",
                        };
                        joins.CurrentRef.ChildRefs.Add(ri);
                        // The parent link is set only on a new child; a reused child already has
                        // it, and roots have none.
                        ri.ParentRef = joins.CurrentRef;
                    }
                }
                // Making this join current means a following navigation node adds its join under
                // this one and not at the root.
                joins.CurrentRef = ri;
                // Column references after this point are prefixed with this join's path, joined by
                // underscores and ending in a dot; PathAppended tells the SQL builder that a
                // prefix is now in effect.
                sqlexpr.CurrentPath = ri.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

            }

            /// <summary>
            /// Offers the user group sort options as the then-by choices of this node, so a chain
            /// can go on to sort by a field of the related group.
            /// </summary>
            protected override void loadOptions() {
                var sts = UserGroupRepoBase.GetSortOptions(true);
                var _thenBys = new global::System.Collections.Generic.List<SortNode>();
                foreach (var s in sts) {
                    _thenBys.Add(s.Node);
                    // Each borrowed node is flagged as not top of chain, since it is used after
                    // this navigation and not as a sort's first node.
                    s.Node.IsTopChain = false;
                }
                this._thenBys = _thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort step from a short message to the user it was sent from, joined on FromID; it works
        /// the same way as UserGroupRefSort.
        /// </summary>
        public class User_FromIDSort : SortNode {


            /// <summary>
            /// Following node in the chain, the one that goes on to sort by a member of the sending
            /// user; null means the chain stops here.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Carried across copies by CreateCopy; nothing in this class reads it.
            /// </summary>
            protected UserRepoBase set = null;

            /// <summary>
            /// Marks the node as going through an entity reference and, by default, not at the
            /// start of a sort chain.
            /// </summary>
            public User_FromIDSort() : base() {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }

            public User_FromIDSort(bool nullable, bool wrapped, bool isnamed) : this() {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }

            public override SortNode CreateNode() {
                return new ShortMessageRepoBase.User_FromIDSort();
            }

            public override SortNode CreateCopy() {
                var newNode = (base.CreateCopy() as ShortMessageRepoBase.User_FromIDSort);
                newNode.set = this.@set;
                return newNode;
            }

            public override string Name {
                get {
                    return @"User_FromID";
                }
            }

            public override string Property {
                get {
                    return @"User_FromID";
                }
            }

            public override SortNode Next {
                get {
                    return _next;
                }
                set {
                    _next = value;
                }
            }

            /// <summary>
            /// Same flow as UserGroupRefSort.UpdateQuery: apply this step, then move on to the
            /// then-by node only if there is one and the step worked.
            /// </summary>
            public override void UpdateQuery<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (!(!(next != null) || next.CurrThenBy == null) && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Starts or continues the path with User_FromID, making a parameter named d only when
            /// the Provider has none yet.
            /// </summary>
            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    System.Linq.Expressions.ParameterExpression p =
                        Provider.p == null ? global::System.Linq.Expressions.Expression.Parameter(typeof(T), @"d") : Provider.p;

                    System.Linq.Expressions.Expression exparam;

                    if (Provider.Accessor == null) {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(p, @"User_FromID");
                    } else {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, @"User_FromID");
                    }

                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = exparam;

                    (this.Next as SortNode).Append(p, exparam, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Extends a path given by an earlier node with User_FromID after saving the incoming
            /// parameter and path in this node's Provider.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    Provider.p = p;
                    Provider.Accessor = cac;

                    cac = global::System.Linq.Expressions.Expression.PropertyOrField(cac, @"User_FromID");

                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;

                    (this.Next as SortNode).Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Registers or reuses a join of Users.ID to ShortMessages.FromID, at the root when no
            /// join is current and under the current join otherwise.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo ri;
                if (joins.CurrentRef == null) {
                    // User_FromID and User_ToID both join the Users table, so they are kept apart
                    // only by MemberRef; reusing one MemberRef for the other would merge them.
                    ri = joins.RefRoots.Where(d => d.MemberRef == @"User_FromID").SingleOrDefault();
                    if (ri == null) {
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"Users",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"FromID" },
                            MemberRef = @"User_FromID"
                        };
                        joins.RefRoots.Add(ri);
                    }
                } else {
                    ri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == @"User_FromID").SingleOrDefault();
                    if (ri == null) {
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"Users",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"FromID" },
                            MemberRef = @"User_FromID",
                        };
                        joins.CurrentRef.ChildRefs.Add(ri);
                        ri.ParentRef = joins.CurrentRef;
                    }
                }
                joins.CurrentRef = ri;
                sqlexpr.CurrentPath = ri.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

            }

            /// <summary>
            /// Then-by choices come from the user sort options, the same source User_ToIDSort uses.
            /// </summary>
            protected override void loadOptions() {
                var sts = UserRepoBase.GetSortOptions(true);
                var _thenBys = new global::System.Collections.Generic.List<SortNode>();
                foreach (var s in sts) {
                    _thenBys.Add(s.Node);
                    s.Node.IsTopChain = false;
                }
                this._thenBys = _thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort step from a short message to the user it was sent to, joined on ToID; apart from
        /// the member and key names it matches User_FromIDSort.
        /// </summary>
        public class User_ToIDSort : SortNode {


            private SortNode _next = null;

            protected UserRepoBase set = null;

            /// <summary>
            /// Same defaults as User_FromIDSort: entity access on, not top of chain.
            /// </summary>
            public User_ToIDSort() : base() {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }

            public User_ToIDSort(bool nullable, bool wrapped, bool isnamed) : this() {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }

            public override SortNode CreateNode() {
                return new ShortMessageRepoBase.User_ToIDSort();
            }

            public override SortNode CreateCopy() {
                var newNode = (base.CreateCopy() as ShortMessageRepoBase.User_ToIDSort);
                newNode.set = this.@set;
                return newNode;
            }

            public override string Name {
                get {
                    return @"User_ToID";
                }
            }

            public override string Property {
                get {
                    return @"User_ToID";
                }
            }

            public override SortNode Next {
                get {
                    return _next;
                }
                set {
                    _next = value;
                }
            }

            /// <summary>
            /// Applies this step and then goes on to the then-by node of the node reported back, on
            /// the same terms as the other navigation nodes.
            /// </summary>
            public override void UpdateQuery<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (!(!(next != null) || next.CurrThenBy == null) && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Adds User_ToID to the current path, or starts one at the element if there is no
            /// accessor, then hands the parameter and the path to the Next node.
            /// </summary>
            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    System.Linq.Expressions.ParameterExpression p =
                        Provider.p == null ? global::System.Linq.Expressions.Expression.Parameter(typeof(T), @"d") : Provider.p;

                    System.Linq.Expressions.Expression exparam;

                    if (Provider.Accessor == null) {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(p, @"User_ToID");
                    } else {
                        exparam = global::System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, @"User_ToID");
                    }

                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = exparam;

                    (this.Next as SortNode).Append(p, exparam, ref Enum, Asc, out next, out Suc);
                }
            }

            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {

                    Provider.p = p;
                    Provider.Accessor = cac;

                    cac = global::System.Linq.Expressions.Expression.PropertyOrField(cac, @"User_ToID");

                    this.Next.Provider.p = p;
                    this.Next.Provider.Accessor = cac;

                    (this.Next as SortNode).Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// The join pairs Users.ID with ShortMessages.ToID; the join found or made here becomes
            /// current so later steps nest under it.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo ri;
                if (joins.CurrentRef == null) {
                    ri = joins.RefRoots.Where(d => d.MemberRef == @"User_ToID").SingleOrDefault();
                    if (ri == null) {
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"Users",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"ToID" },
                            MemberRef = @"User_ToID"
                        };
                        joins.RefRoots.Add(ri);
                    }
                } else {
                    ri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == @"User_ToID").SingleOrDefault();
                    if (ri == null) {
                        ri = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema(@"dbo"),
                            JointSetName_ = @"Users",
                            JointKeys_ = new string[] { @"ID" },
                            CurrSetPath_ = rspecs.mapSchema(@"dbo"),
                            CurrSetName_ = @"ShortMessages",
                            CurrKeys_ = new string[] { @"ToID" },
                            MemberRef = @"User_ToID",
                        };
                        joins.CurrentRef.ChildRefs.Add(ri);
                        ri.ParentRef = joins.CurrentRef;
                    }
                }
                joins.CurrentRef = ri;
                sqlexpr.CurrentPath = ri.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

            }

            /// <summary>
            /// Fills the then-by choices with the user sort options and marks each as not top of
            /// chain.
            /// </summary>
            protected override void loadOptions() {
                var sts = UserRepoBase.GetSortOptions(true);
                var _thenBys = new global::System.Collections.Generic.List<SortNode>();
                foreach (var s in sts) {
                    _thenBys.Add(s.Node);
                    s.Node.IsTopChain = false;
                }
                this._thenBys = _thenBys.ToArray();
            }
        }

        /// <summary>
        /// Sort step that goes back to the ShortMessages table itself: it drops any navigation path
        /// and join context, so the node after it sorts by a column of the root entity.
        /// </summary>
        public class CurrTableSort : CurrTableSortBase {

            /// <summary>
            /// Identifies the data set this node belongs to; the value is fixed.
            /// </summary>
            public override string SetTypeID {
                get {
                    return @"ShortMessageSetDS";
                }
            }

            /// <summary>
            /// Node that sorts by a column of the current table; null means nothing follows.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Unlike the navigation nodes, IsTopChain is not set here, so the base default holds.
            /// </summary>
            public CurrTableSort() : base() {
                this.IsEntityAccess = true;
            }

            public override string Name {
                get {
                    return @"CurrentTable";
                }
            }

            public override string Property {
                get {
                    return @"CurrentTable";
                }
            }

            public override SortNode Next {
                get {
                    return _next;
                }
                set {
                    _next = value;
                }
            }

            public override SortNode CreateNode() {
                return new ShortMessageRepoBase.CurrTableSort();
            }

            /// <summary>
            /// Same flow as the navigation nodes, but this step only resets the path before the
            /// next node runs.
            /// </summary>
            public override void UpdateQuery<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                this.Append(ref Enum, out next, out Suc);
                if (!(!(next != null) || next.CurrThenBy == null) && Suc)
                    next.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }

            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Passes the shared parameter on and clears the accessor, so the next node builds its
            /// member access straight from the element, e.g. d.Column and not a path through a
            /// related entity.
            /// </summary>
            public override void Append<T>(ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {
                    // Provider.p may still be null here; in that case the next node's own Append
                    // makes a new parameter.
                    this.Next.Provider.p = Provider.p;
                    this.Next.Provider.Accessor = null;
                    (this.Next as SortNode).Append(ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// The path in cac is dropped on purpose: only the parameter p is passed on, and the
            /// next node starts again from the element.
            /// </summary>
            public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref global::System.Collections.Generic.IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (this.Next != null) {
                    this.Next.Provider.p = p;
                    // Calls the top-of-chain Append overload, not the path-taking one, so the next
                    // node acts as if it began a new path.
                    this.Next.Provider.Accessor = null;
                    (this.Next as SortNode).Append(ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Resets the SQL context to the base table: no current join, so a later navigation is
            /// added as a root join, and an empty column prefix with PathAppended false.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                joins.CurrentRef = null;
                sqlexpr.CurrentPath = "";
                sqlexpr.PathAppended = false;
            }

            /// <summary>
            /// Left empty, so this node offers no then-by choices of its own.
            /// </summary>
            protected override void loadOptions() {
            }
        }


        #endregion

	}
}

#pragma warning restore 1591
