/*
 * Builds sort nodes for MemberNotifications that can reorder a LINQ or in-memory sequence and can
 * also emit SQL ORDER BY text. A column node such as UserIDSort builds a lambda that reads its
 * column and applies OrderBy or ThenBy. The three reference nodes extend a member-access
 * expression through one navigation property and hand it to their Next node, so the column sort
 * reads a path such as d.UserRef.<column>. In SQL, the reference nodes register a join in the
 * SetRefTree and set SqlQueryExpr.CurrentPath, which the following column node reads;
 * CurrTableSort clears that state back to the root table. Provider.p and Provider.Accessor carry
 * the lambda parameter and the accessor between nodes, so Next must be wired before Append runs.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    public abstract partial class MemberNotificationRepoBase : IJointSet {
        /// <summary>
        ///  Represents sort option for the entity  by UserID
        /// </summary>
        public partial class UserIDSort : SortNode {
            /// <summary>
            /// Sorts directly on UserID, or on UserID under a path a reference node has already
            /// stored in Provider. Suc is always true and next is this node, so the caller
            /// continues from here. An explicit Asc overrides the node's own Ascending flag.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool Asce = Asc != null ? (bool)Asc : Ascending;
                // Reuses the parameter a reference node stored, so the lambda's parameter matches
                // the one inside Provider.Accessor. A fresh "d" parameter is used only when this
                // is the root sort.
                var accessorExpression = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                // With no accessor the lambda is d => d.UserID. With an accessor such as d.UserRef
                // it becomes d => d.UserRef.UserID, reaching the column through the navigation
                // path.
                Expression<Func<T, String>> MemberExpr =
                (Expression<Func<T, String>>)Expression.Lambda(
                     Expression.PropertyOrField(
                         Provider.Accessor == null ? (Expression)accessorExpression : Provider.Accessor,
                     "UserID"), accessorExpression);
                // The compiled delegate is for the IEnumerable branches. The queryable branches
                // pass the expression tree itself so the provider can translate it.
                var ExprElem = MemberExpr.Compile();
                // Check order matters: IOrderedQueryable<T> derives from IQueryable<T>, so it must
                // be tested first or an existing ordering would be replaced by OrderBy instead of
                // extended with ThenBy. Queryables are tested before plain enumerables so that
                // expression trees are preferred over delegates.
                if (Enum is IOrderedQueryable<T>)
                    Enum = Asce ? (Enum as IOrderedQueryable<T>).ThenBy(MemberExpr) : (Enum as IOrderedQueryable<T>).ThenByDescending(MemberExpr);
                else if (Enum is IQueryable<T>)
                    Enum = Asce ? (Enum as IQueryable<T>).OrderBy(MemberExpr) : (Enum as IQueryable<T>).OrderByDescending(MemberExpr);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = Asce ? (Enum as IOrderedEnumerable<T>).ThenBy(ExprElem) : (Enum as IOrderedEnumerable<T>).ThenByDescending(ExprElem);
                else
                    Enum = Asce ? Enum.OrderBy(ExprElem) : Enum.OrderByDescending(ExprElem);
            }

            /// <summary>
            /// Called by a reference node, which passes the shared parameter p and the accessor cac
            /// it has extended. Example: for cac = d.X.UserRef, this builds d =&gt;
            /// d.X.UserRef.UserID.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = this;
                bool Asce = Asc != null ? (bool)Asc : Ascending;
                // Stores p so that later nodes in this chain, which read Provider.p, build lambdas
                // over the same parameter.
                Provider.p = p;
                Expression<Func<T, String>> MemberExpr = (Expression<Func<T, String>>)Expression.Lambda(Expression.PropertyOrField(cac, "UserID"), p);
                var ExprElem = MemberExpr.Compile();
                // Uses the same four-way choice between ThenBy and OrderBy, queryable and
                // enumerable, as the overload without a path.
                if (Enum is IOrderedQueryable<T>)
                    Enum = Asce ? (Enum as IOrderedQueryable<T>).ThenBy(MemberExpr) : (Enum as IOrderedQueryable<T>).ThenByDescending(MemberExpr);
                else if (Enum is IQueryable<T>)
                    Enum = Asce ? (Enum as IQueryable<T>).OrderBy(MemberExpr) : (Enum as IQueryable<T>).OrderByDescending(MemberExpr);
                else if (Enum is IOrderedEnumerable<T>)
                    Enum = Asce ? (Enum as IOrderedEnumerable<T>).ThenBy(ExprElem) : (Enum as IOrderedEnumerable<T>).ThenByDescending(ExprElem);
                else
                    Enum = Asce ? Enum.OrderBy(ExprElem) : Enum.OrderByDescending(ExprElem);
            }
            /// <summary>
            /// Writes this column's ORDER BY term. It uses the node's Ascending flag; the Asc
            /// override taken by Append plays no part here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                // A separator is added only when earlier terms exist. For example, after "A ASC"
                // this appends ", <term> DESC", and the first term gets no leading comma.
                var comma = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // PathAppended is false at the root and after CurrTableSort.ToSql. In that case
                // the column is qualified with the mapped schema and the quoted
                // MemberNotifications table name, using the provider's quote strings _elq and
                // _erq.
                if (!sqlexpr.PathAppended) {
                    sqlexpr.OrderExpr.Append(comma +
                    rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq +
                    "." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                    return;
                }
                // After a reference node's ToSql, CurrentPath holds the join alias built by
                // GetRefPath plus ".". The column is then qualified by that alias, so it sorts on
                // the joined table.
                sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            /// <summary>
            /// Builds the options that may follow this sort: eleven column sorts with their
            /// per-column flags, plus the three reference sorts that lead into related tables.
            /// </summary>
            protected override void loadOptions() {
                List<SortNode> _sorters = new List<SortNode>() { new IDSort(false, false, false, false), new CreatedDateSort(false, false, false, false), new PriorityLevelSort(false, false, false, false), new TitleSort(false, false, false, false), new ReadOnceSort(true, true, true, false), new ReadCountSort(false, false, false, false), new BoockmarkedSort(true, true, true, false), new ProcessedSort(true, true, true, false), new ProcessedDateSort(true, true, false, false), new ApplicationIDSort(false, false, false, false), new TypeIDSort(false, false, false, false) };
                _sorters.AddRange(new SortNode[] { new Application_RefSort(false, false, false), new MemberNotificationTypeRefSort(false, false, false), new UserRefSort(false, false, false) });
                // Inside a chain that started elsewhere, the options are marked as non-top. The
                // first CurrTableSortBase in the previous node's then-bys is also offered, so the
                // chain can return to the root table. The break keeps at most one such option.
                if (!IsTopChain) {
                    foreach (SortNode _sorter in _sorters) {
                        _sorter.IsTopChain = false;
                    }
                    if (PrevBy != null) {

                        foreach (SortNode pbt in this.PrevBy.ThenBys) {
                            if (pbt is CurrTableSortBase) {
                                _sorters.Add(pbt);
                                break;
                            }
                        }
                    }
                }
                // The list is frozen into _thenBys. Later changes to _sorters would not affect the
                // options.
                _thenBys = _sorters.ToArray();
            }
        }

        /// <summary>
        /// Navigation step through Application_Ref into the Applications table. On its own it sorts
        /// nothing; Next must hold the sort node of the referenced entity.
        /// </summary>
        public class Application_RefSort : SortNode {
            /// <summary>
            /// The node chosen on the referenced entity. When it is null, Append leaves the
            /// sequence unchanged.
            /// </summary>
            private SortNode _next = null;
            /// <summary>
            /// Repository reference carried over by CreateCopy; it is not read anywhere else in
            /// this class.
            /// </summary>
            protected Application_RepoBase set = null;
            public Application_RefSort() : base() {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            /// <summary>
            /// Records nullability, wrapping and naming flags. A reference step is always entity
            /// access and never the top of a chain.
            /// </summary>
            public Application_RefSort(bool nullable, bool wrapped, bool isnamed) {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            public override SortNode CreateNode() {
                return new Application_RefSort();
            }
            /// <summary>
            /// The cast assumes base.CreateCopy yields an Application_RefSort. If it did not, "as"
            /// would give null and the assignment would throw.
            /// </summary>
            public override SortNode CreateCopy() {
                var cnode = base.CreateCopy();
                (cnode as Application_RefSort).set = this.set;
                return cnode;
            }
            public override string Name { get { return "Application_Ref"; } }
            public override string Property { get { return "Application_Ref"; } }

            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }

            /// <summary>
            /// Applies this step and the sort beneath it with default direction. While each step
            /// succeeds, it then recurses into the next node's current then-by, so secondary sorts
            /// follow the primary one.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if ((next != null && next.CurrThenBy != null) && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Root-level entry. It starts the path from Provider.p, or from a new "d" parameter,
            /// and appends .Application_Ref. Suc stays true and next stays null when Next is unset.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Expression memberExpr;
                    var accessorExpression = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                    if (Provider.Accessor == null) {
                        // With no accessor the path starts at the parameter itself, for example
                        // d.Application_Ref.
                        memberExpr = Expression.PropertyOrField(accessorExpression, "Application_Ref");
                    } else {
                        // An existing accessor is extended instead, for example
                        // d.UserRef.Application_Ref, so the step can be nested after another
                        // reference.
                        memberExpr = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
                    }
                    // Next reads these values in its own Append, so they must be set before the
                    // call.
                    Next.Provider.p = accessorExpression;
                    Next.Provider.Accessor = memberExpr;
                    Next.Append(accessorExpression, memberExpr, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Nested entry. This node's Provider keeps the path as it arrived. Then one level is
            /// added, so cac d.X becomes d.X.Application_Ref, and is passed down together with the
            /// same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "Application_Ref");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Ensures the SQL join Applications.ID = MemberNotifications.ApplicationID exists,
            /// then points the path state at it so the following column node qualifies its column
            /// with this join's alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo refInfo;
                // With no current reference this is a top-level join, looked up among the roots.
                // Find-or-create keeps one entry per member name, so two sorts through
                // Application_Ref share a single join.
                if (joins.CurrentRef == null) {
                    refInfo = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "ApplicationID" },
                            MemberRef = "Application_Ref"
                        };
                        joins.RefRoots.Add(refInfo);
                    }
                } else {
                    // Nested below another join, the entry is kept as a child of the current
                    // reference. ParentRef is set so GetRefPath can build the alias from the whole
                    // chain.
                    refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "ApplicationID" },
                            MemberRef = "Application_Ref"
                        };
                        joins.CurrentRef.ChildRefs.Add(refInfo);
                        refInfo.ParentRef = joins.CurrentRef;
                    }
                }
                // Moves the cursor to this join. The next reference step nests under it, and the
                // next column step uses its path.
                joins.CurrentRef = refInfo;
                sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }
            /// <summary>
            /// The options after this step are all sort options of the Applications entity. Each is
            /// marked non-top because it is reached through a reference.
            /// </summary>
            protected override void loadOptions() {
                List<SortToken> tokens = Application_RepoBase.GetSortOptions(true);
                List<SortNode> _sorters = new List<SortNode>();
                foreach (SortToken tk in tokens) {
                    _sorters.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = _sorters.ToArray();
            }
        }
        /// <summary>
        /// Navigation step through MemberNotificationTypeRef into MemberNotificationTypes, built
        /// like Application_RefSort; Next must hold the referenced entity's sort node.
        /// </summary>
        public class MemberNotificationTypeRefSort : SortNode {
            private SortNode _next = null;
            protected MemberNotificationTypeRepoBase set = null;
            public MemberNotificationTypeRefSort() : base() {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            public MemberNotificationTypeRefSort(bool nullable, bool wrapped, bool isnamed) {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            public override SortNode CreateNode() {
                return new MemberNotificationTypeRefSort();
            }
            /// <summary>
            /// Copies the repository reference after the base copy; the cast assumes the copy is a
            /// MemberNotificationTypeRefSort.
            /// </summary>
            public override SortNode CreateCopy() {
                var cnode = base.CreateCopy();
                (cnode as MemberNotificationTypeRefSort).set = this.set;
                return cnode;
            }
            public override string Name { get { return "MemberNotificationTypeRef"; } }
            public override string Property { get { return "MemberNotificationTypeRef"; } }

            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }

            /// <summary>
            /// Runs this step and its inner sort, then continues into the current then-by while
            /// each step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if ((next != null && next.CurrThenBy != null) && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Builds the path with .MemberNotificationTypeRef from the stored accessor or from the
            /// parameter, and stores both on Next before delegating. With no Next the sequence is
            /// left unchanged.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Expression memberExpr;
                    var accessorExpression = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                    if (Provider.Accessor == null) {
                        memberExpr = Expression.PropertyOrField(accessorExpression, "MemberNotificationTypeRef");
                    } else {
                        memberExpr = Expression.PropertyOrField(Provider.Accessor, "MemberNotificationTypeRef");
                    }
                    Next.Provider.p = accessorExpression;
                    Next.Provider.Accessor = memberExpr;
                    Next.Append(accessorExpression, memberExpr, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Keeps the incoming path on this node, then extends cac by MemberNotificationTypeRef
            /// for Next, sharing parameter p.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "MemberNotificationTypeRef");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Finds or creates the join MemberNotificationTypes.ID = MemberNotifications.TypeID,
            /// as a root or as a child of the current reference, then makes it current and sets
            /// CurrentPath to its alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo refInfo;
                if (joins.CurrentRef == null) {
                    refInfo = joins.RefRoots.Where(d => d.MemberRef == "MemberNotificationTypeRef").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "MemberNotificationTypes",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "TypeID" },
                            MemberRef = "MemberNotificationTypeRef"
                        };
                        joins.RefRoots.Add(refInfo);
                    }
                } else {
                    // The nested lookup is scoped to the current reference's children, so the same
                    // member under different parents gets separate joins.
                    refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "MemberNotificationTypeRef").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "MemberNotificationTypes",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "TypeID" },
                            MemberRef = "MemberNotificationTypeRef"
                        };
                        joins.CurrentRef.ChildRefs.Add(refInfo);
                        refInfo.ParentRef = joins.CurrentRef;
                    }
                }
                joins.CurrentRef = refInfo;
                sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }
            /// <summary>
            /// The options after this step come from MemberNotificationTypeRepoBase's sort options,
            /// each marked non-top.
            /// </summary>
            protected override void loadOptions() {
                List<SortToken> tokens = MemberNotificationTypeRepoBase.GetSortOptions(true);
                List<SortNode> _sorters = new List<SortNode>();
                foreach (SortToken tk in tokens) {
                    _sorters.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = _sorters.ToArray();
            }
        }
        /// <summary>
        /// Navigation step through UserRef into the Users table, following the same pattern as the
        /// other two reference sorts.
        /// </summary>
        public class UserRefSort : SortNode {
            private SortNode _next = null;
            protected UserRepoBase set = null;
            public UserRefSort() : base() {
                this.IsEntityAccess = true;
                this.IsTopChain = false;
            }
            public UserRefSort(bool nullable, bool wrapped, bool isnamed) {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsEntityAccess = true;
                this.IsItemNamed = isnamed;
                this.IsTopChain = false;
            }
            public override SortNode CreateNode() {
                return new UserRefSort();
            }
            public override SortNode CreateCopy() {
                var cnode = base.CreateCopy();
                (cnode as UserRefSort).set = this.set;
                return cnode;
            }
            public override string Name { get { return "UserRef"; } }
            public override string Property { get { return "UserRef"; } }

            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }

            /// <summary>
            /// Applies the step and its inner sort, then chains into the next node's current
            /// then-by while each step succeeds.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if ((next != null && next.CurrThenBy != null) && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Adds .UserRef to the stored accessor or to the parameter, hands both to Next and
            /// lets Next apply the ordering.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Expression memberExpr;
                    var accessorExpression = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                    if (Provider.Accessor == null) {
                        memberExpr = Expression.PropertyOrField(accessorExpression, "UserRef");
                    } else {
                        memberExpr = Expression.PropertyOrField(Provider.Accessor, "UserRef");
                    }
                    Next.Provider.p = accessorExpression;
                    Next.Provider.Accessor = memberExpr;
                    Next.Append(accessorExpression, memberExpr, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Saves the incoming parameter and path, then passes Next the path extended by
            /// UserRef. Example: cac d becomes d.UserRef.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Provider.p = p;
                    Provider.Accessor = cac;
                    cac = Expression.PropertyOrField(cac, "UserRef");
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Registers or reuses the join Users.ID = MemberNotifications.UserID. SingleOrDefault
            /// would throw on duplicate entries, and find-or-create prevents them.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                SetRefInfo refInfo;
                if (joins.CurrentRef == null) {
                    refInfo = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "UserID" },
                            MemberRef = "UserRef"
                        };
                        joins.RefRoots.Add(refInfo);
                    }
                } else {
                    refInfo = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();
                    if (refInfo == null) {
                        refInfo = new SetRefInfo {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "MemberNotifications",
                            CurrKeys_ = new string[] { "UserID" },
                            MemberRef = "UserRef"
                        };
                        joins.CurrentRef.ChildRefs.Add(refInfo);
                        refInfo.ParentRef = joins.CurrentRef;
                    }
                }
                // The column sort that follows reads this path and emits alias.column instead of
                // the root table name.
                joins.CurrentRef = refInfo;
                sqlexpr.CurrentPath = refInfo.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }
            /// <summary>
            /// The options after this step are the Users entity's sort options, each marked
            /// non-top.
            /// </summary>
            protected override void loadOptions() {
                List<SortToken> tokens = UserRepoBase.GetSortOptions(true);
                List<SortNode> _sorters = new List<SortNode>();
                foreach (SortToken tk in tokens) {
                    _sorters.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                _thenBys = _sorters.ToArray();
            }
        }
        /// <summary>
        /// Returns the chain to the MemberNotifications root after a descent into references. It
        /// clears the accessor path in LINQ and the join cursor in SQL.
        /// </summary>
        public class CurrTableSort : CurrTableSortBase {
            /// <summary>
            /// Identifier string reported to the base class; nothing in this class reads it.
            /// </summary>
            public override string SetTypeID { get { return "MemberNotificationSetDS"; } }
            private SortNode _next = null;
            public CurrTableSort() {
                this.IsEntityAccess = true;
            }
            public override string Name { get { return "CurrentTable"; } }
            public override string Property { get { return "CurrentTable"; } }

            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }
            public override SortNode CreateNode() {
                return new CurrTableSort();
            }
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode next;
                Append(ref Enum, out next, out Suc);
                if ((next != null && next.CurrThenBy != null) && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                this.Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Passes only the parameter and clears Accessor. Next therefore sorts on the root
            /// entity's own member, for example d.UserID, rather than on a referenced member.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Next.Provider.p = Provider.p;
                    Next.Provider.Accessor = null;
                    // Calls the overload without a path, so Next builds its lambda from Provider.p
                    // with no accessor.
                    Next.Append(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// The incoming accessor cac is ignored on purpose. Only p is kept, so the sort jumps
            /// back to the root entity no matter how deep the chain was.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;
                if (Next != null) {
                    Next.Provider.p = p;
                    Next.Provider.Accessor = null;
                    Next.Append(ref Enum, Asc, out next, out Suc);
                }
            }
            /// <summary>
            /// Resets the join cursor and path, so the next column node takes the unqualified
            /// branch and prefixes the root table name.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                joins.CurrentRef = null;
                sqlexpr.CurrentPath = "";
                sqlexpr.PathAppended = false;
            }
            /// <summary>
            /// This node adds no ordering of its own and offers no then-by options.
            /// </summary>
            protected override void loadOptions() {

            }
        }
    }
}
