/*
 * Builds sort chains for Announcements in two forms, as LINQ ordering over queryable or in-memory
 * sequences and as SQL ORDER BY text with join descriptions. Column nodes (CreatedUserID, GroupID)
 * order by their own member; reference nodes (Application_Ref, UserGroupRef, UserRef) add no
 * ordering of their own and pass a longer member-access expression to their Next node. The
 * hand-off runs through Provider.p and Provider.Accessor: a reference node writes the lambda
 * parameter and the access path into Next.Provider before calling Next's (p, cac) Append. The
 * column node at the end of the chain then builds its key on that nested path and not on the item
 * itself. In ToSql, a reference node first registers its join and sets sqlexpr.CurrentPath and
 * PathAppended, which later column nodes read to qualify the column.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;


    using GarreLix.RDB.Data;
    using GarreLix.RDB.Data.MembershipPlus;

    using Resources;
    using Lucene.Net.Search;
    using System.Data.Common;
    using System.Data;
    using System.Data.SqlTypes;

    public abstract partial class AnnouncementRepoBase : IJointSet
    {
        #region SortNode classes 

        // Data Sorter
        // generated sort class for object property

        public partial class CreatedUserIDSort : SortNode
        {
            /// <summary>
            /// An explicit Asc overrides the node's Ascending. The key selector reads CreatedUserID
            /// from Provider.Accessor when an upstream reference node stored one, and otherwise
            /// from the item parameter. next is always this node, and Suc is always true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {


                Suc = true;
                next = this;

                // For example, with Asc null and Ascending true the sort is ascending; with Asc
                // false it is descending whatever Ascending holds.
                var ascending = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, String>> keySelect;

                // Reusing Provider.p keeps the lambda's parameter the same ParameterExpression
                // that appears inside Provider.Accessor, so the access path stays bound to the
                // lambda's input.
                var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                if (Provider.Accessor == null)
                {
                    // The as cast yields a Func<T, String> expression only when the member is
                    // typed string; for any other member type it yields null.
                    keySelect = Expression.Lambda(Expression.PropertyOrField(d, "CreatedUserID"), d) as Expression<Func<T, String>>;
                }
                else
                {
                    keySelect = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreatedUserID"), d) as Expression<Func<T, String>>;
                }

                // The compiled delegate is used only by the in-memory branches. The queryable
                // branches keep the expression tree so the query provider can translate it.
                var keySort = keySelect.Compile();

                // The order of the tests matters. An IOrderedQueryable is also an IQueryable, and
                // an IQueryable is also an IEnumerable. Testing the ordered form first makes this
                // key a ThenBy that keeps earlier keys as the primary order, instead of an OrderBy
                // that would replace them.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (ascending)
                        Enum = ((IOrderedQueryable<T>)Enum).ThenBy(keySelect);
                    else
                        Enum = ((IOrderedQueryable<T>)Enum).ThenByDescending(keySelect);
                }
                else if (Enum is IQueryable<T>)
                {

                    // The sequence is unordered, so this key becomes the primary OrderBy.
                    if (ascending)
                        Enum = ((IQueryable<T>)Enum).OrderBy(keySelect);
                    else
                        Enum = ((IQueryable<T>)Enum).OrderByDescending(keySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {

                    // In-memory sequence that is already ordered: the compiled delegate is added
                    // as a secondary key.
                    if (ascending)
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenBy(keySort);

                    else
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenByDescending(keySort);
                }
                else
                {
                    // Plain in-memory sequence: it starts a new ordering with the compiled
                    // delegate.
                    if (ascending)
                        Enum = Enum.OrderBy(keySort);
                    else
                        Enum = Enum.OrderByDescending(keySort);
                }
            }

            /// <summary>
            /// Entry point used by a reference node. p is the shared lambda parameter and cac is
            /// the access path built so far, such as d.UserGroupRef. The key becomes
            /// cac.CreatedUserID under p, and the same four-way dispatch follows.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                var ascending = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p; // assume parameter has already been set in the call for yeild return operation

                // Unlike the other overload, this always builds on cac, even if Provider.Accessor
                // holds something else.
                var keySelect = Expression.Lambda(Expression.PropertyOrField(cac, "CreatedUserID"), p) as Expression<Func<T, String>>;
                var keySort = keySelect.Compile();

                // test type and ascending option

                if (Enum is IOrderedQueryable<T>)
                {
                    if (ascending)
                        Enum = ((IOrderedQueryable<T>)Enum).ThenBy(keySelect);
                    else
                        Enum = ((IOrderedQueryable<T>)Enum).ThenByDescending(keySelect);
                }
                else if (Enum is IQueryable<T>)
                {

                    if (ascending)
                        Enum = ((IQueryable<T>)Enum).OrderBy(keySelect);
                    else
                        Enum = ((IQueryable<T>)Enum).OrderByDescending(keySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {

                    if (ascending)
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenBy(keySort);

                    else
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenByDescending(keySort);
                }
                else
                {
                    if (ascending)
                        Enum = Enum.OrderBy(keySort);
                    else
                        Enum = Enum.OrderByDescending(keySort);
                }
            }

            /// <summary>
            /// Appends one ORDER BY term. Only Ascending decides the direction, because the Asc
            /// override used by Append does not reach SQL. If OrderExpr already holds a term, qd
            /// puts ", " before the new one; if it is empty, nothing is added.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var qd = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // With no reference node before this one, the column is qualified by the mapped
                // schema and the quoted Announcements table name.
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(qd + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "CreatedUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    // A preceding reference node's ToSql set CurrentPath, which ends in ".", so
                    // the column is qualified by that joined path.
                    sqlexpr.OrderExpr.Append(qd + sqlexpr.CurrentPath + rspecs._elq + "CreatedUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }


            /// <summary>
            /// Builds the follow-up choices offered after this node: the Announcements columns
            /// other than CreatedUserID, then the three reference nodes. The node leaves itself
            /// out, so a chain cannot repeat it right away.
            /// </summary>
            protected override void loadOptions()
            {
                // the options for this node are the primary sort
                // choices for Announcements
                // first load
                var setopt = new List<SortNode> {
				        new IDSort(false, false, false, false) { },
				        new CreatedDateSort(false, false, false, false) { },
				        new DispOrderSort(false, false, false, false) { },
				        new TitleSort(false, false, false, false) { },
				        new ExpireDateSort(true, true, false, false) { },
				        new LastModifiedSort(true, true, false, false) { },
				        new ApplicationIDSort(true, false, false, false) { },
				        new GroupIDSort(true, false, false, false) { },
		        };

                // check for entity access references
                setopt.AddRange(new SortNode[] {
					    new Application_RefSort(true, false, false) { },
					    new UserGroupRefSort(true, false, false) { },
					    new UserRefSort(true, false, false) { },
				});


                // Below the top of a chain, every option is marked as not top-of-chain.
                if (!IsTopChain)
                {
                    // options are no longer at the top of the chain
                    foreach (SortNode sopt in setopt)
                    {
                        var sn = sopt as SortNode;
                        sn.IsTopChain = false;
                    }

                    if (PrevBy != null)
                    {

                        // Adds at most one more option: the first CurrTableSortBase in the
                        // previous node's ThenBys. The break stops the scan after that match.
                        foreach (SortNode psn in PrevBy.ThenBys)
                        {
                            var sn = psn as SortNode;

                            if (sn is CurrTableSortBase)
                            {
                                setopt.Add(sn);
                                break;
                            }
                        }
                    }
                }

                // Each call replaces _thenBys as a whole, so loading twice does not add
                // duplicates.
                _thenBys = setopt.ToArray();
            }
        }

        /// <summary>
        /// Orders Announcements by GroupID. Next always reads null, so this node always ends a
        /// chain and hands nothing further on.
        /// </summary>
        public class GroupIDSort : SortNode
        {
            public GroupIDSort() { }

            /// <summary>
            /// Sets three flags and leaves IsBool at its default; the four-argument form below also
            /// sets IsBool.
            /// </summary>
            public GroupIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsItemNamed = isnamed;
            }

            public GroupIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable = nullable;
                this.IsNullWrapped = wrapped;
                this.IsBool = isbool;
                this.IsItemNamed = isnamed;
            }

            public override SortNode CreateNode()
            {
                return new GroupIDSort();
            }

            public override string Name
            {
                get { return "GroupID"; }
            }

            public override string Property
            {
                get { return "GroupID"; }
            }

            /// <summary>
            /// The setter ignores what it is given, so linking a node after GroupID has no effect.
            /// </summary>
            public override SortNode Next
            {

                get
                {
                    return null;
                }

                set
                {
                    // expression should not change

                }
            }


            /// <summary>
            /// Applies this node's order. If that works and the returned node has a selected
            /// CurrThenBy, it recurses into that node so the next key is added to the ordered
            /// result. snext is always this node here, so it needs no null check.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {

                SortNode snext;

                Append(ref Enum, out snext, out Suc);

                // Check the next appends after converstion
                if (snext.CurrThenBy != null && Suc)
                    snext.CurrThenBy.UpdateQuery(ref Enum, out Suc);

            }

            /// <summary>
            /// Passes a null Asc, so the node's own Ascending decides the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);

            }

            /// <summary>
            /// Same steps as the CreatedUserID node. For example, a List&lt;T&gt; with Asc true
            /// reaches the last branch and becomes Enum.OrderBy(keySort) on GroupID.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                var ascending = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, String>> keySelect;

                var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                if (Provider.Accessor == null)
                {
                    keySelect = Expression.Lambda(Expression.PropertyOrField(d, "GroupID"), d) as Expression<Func<T, String>>;
                }
                else
                {
                    keySelect = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "GroupID"), d) as Expression<Func<T, String>>;
                }

                var keySort = keySelect.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (ascending)
                        Enum = ((IOrderedQueryable<T>)Enum).ThenBy(keySelect);
                    else
                        Enum = ((IOrderedQueryable<T>)Enum).ThenByDescending(keySelect);
                }
                else if (Enum is IQueryable<T>)
                {

                    if (ascending)
                        Enum = ((IQueryable<T>)Enum).OrderBy(keySelect);
                    else
                        Enum = ((IQueryable<T>)Enum).OrderByDescending(keySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {

                    if (ascending)
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenBy(keySort);

                    else
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenByDescending(keySort);
                }
                else
                {
                    if (ascending)
                        Enum = Enum.OrderBy(keySort);
                    else
                        Enum = Enum.OrderByDescending(keySort);
                }
            }

            /// <summary>
            /// Called by a reference node. The key is cac.GroupID under p, so on an
            /// IOrderedQueryable it becomes ThenBy(p =&gt; cac.GroupID).
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;

                var ascending = Asc.HasValue ? Asc.Value : Ascending;

                Provider.p = p; // assume parameter has already been set in the call for yeild return operation

                var keySelect = Expression.Lambda(Expression.PropertyOrField(cac, "GroupID"), p) as Expression<Func<T, String>>;
                var keySort = keySelect.Compile();

                // test type and ascending option

                if (Enum is IOrderedQueryable<T>)
                {
                    if (ascending)
                        Enum = ((IOrderedQueryable<T>)Enum).ThenBy(keySelect);
                    else
                        Enum = ((IOrderedQueryable<T>)Enum).ThenByDescending(keySelect);
                }
                else if (Enum is IQueryable<T>)
                {

                    if (ascending)
                        Enum = ((IQueryable<T>)Enum).OrderBy(keySelect);
                    else
                        Enum = ((IQueryable<T>)Enum).OrderByDescending(keySelect);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {

                    if (ascending)
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenBy(keySort);

                    else
                        Enum = ((IOrderedEnumerable<T>)Enum).ThenByDescending(keySort);
                }
                else
                {
                    if (ascending)
                        Enum = Enum.OrderBy(keySort);
                    else
                        Enum = Enum.OrderByDescending(keySort);
                }
            }

            /// <summary>
            /// The direction comes from Ascending alone. A leading ", " appears only when earlier
            /// ORDER BY terms exist.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var qd = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(qd + rspecs.mapSchema("dbo") + rspecs._elq + "Announcements" + rspecs._erq + "." + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    sqlexpr.OrderExpr.Append(qd + sqlexpr.CurrentPath + rspecs._elq + "GroupID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }


            /// <summary>
            /// Uses the same option set as the CreatedUserID node, with GroupIDSort swapped for
            /// CreatedUserIDSort, so this node does not offer itself.
            /// </summary>
            protected override void loadOptions()
            {
                // the options for this node are the primary sort
                // choices for Announcements
                // first load
                var setopt = new List<SortNode> {
				        new IDSort(false, false, false, false) { },
				        new CreatedDateSort(false, false, false, false) { },
				        new DispOrderSort(false, false, false, false) { },
				        new TitleSort(false, false, false, false) { },
				        new ExpireDateSort(true, true, false, false) { },
				        new LastModifiedSort(true, true, false, false) { },
				        new ApplicationIDSort(true, false, false, false) { },
				        new CreatedUserIDSort(true, false, false, false) { },
		        };

                // check for entity access references
                setopt.AddRange(new SortNode[] {
					    new Application_RefSort(true, false, false) { },
					    new UserGroupRefSort(true, false, false) { },
					    new UserRefSort(true, false, false) { },
				});


                if (!IsTopChain)
                {
                    // options are no longer at the top of the chain
                    foreach (SortNode sopt in setopt)
                    {
                        var sn = sopt as SortNode;
                        sn.IsTopChain = false;
                    }

                    if (PrevBy != null)
                    {

                        // As above, at most one CurrTableSortBase taken from the previous node's
                        // choices is appended.
                        foreach (SortNode psn in PrevBy.ThenBys)
                        {
                            var sn = psn as SortNode;

                            if (sn is CurrTableSortBase)
                            {
                                setopt.Add(sn);
                                break;
                            }
                        }
                    }
                }

                _thenBys = setopt.ToArray();
            }
        }

        /// <summary>
        /// Steps from an Announcement to its Application_Ref. It orders nothing itself: the column
        /// node set as Next supplies the key, and this node extends its access path and adds the
        /// matching SQL join.
        /// </summary>
        public class Application_RefSort : SortNode
        {
            /// <summary>
            /// Target of the step. While it is null, both Append overloads leave Enum unchanged and
            /// report next as null.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Carried into copies by CreateCopy.
            /// </summary>
            protected Application_RepoBase set = null;

            /// <summary>
            /// Both constructors mark the node as entity access and not top-of-chain.
            /// </summary>
            public Application_RefSort() { this.IsEntityAccess = true; this.IsTopChain = false; }
            public Application_RefSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsEntityAccess = true; this.IsItemNamed = isnamed; this.IsTopChain = false; }

            public override SortNode CreateNode()
            {
                return new Application_RefSort();
            }

            /// <summary>
            /// The base copy is taken first, then this node's set reference is given to the copy.
            /// </summary>
            public override SortNode CreateCopy()
            {
                SortNode sn = (SortNode)base.CreateCopy();
                (sn as Application_RefSort).set = this.set;
                return sn;
            }

            public override string Name
            {
                get { return "Application_Ref"; }
            }

            public override string Property
            {
                get { return "Application_Ref"; }
            }

            public override SortNode Next
            {

                get
                {
                    // Unlike the GroupID node, this Next stores and returns what was set, so a
                    // chain can continue past the reference.
                    return _next;
                }

                set
                {
                    _next = value;
                }
            }


            /// <summary>
            /// snext can be null here when Next is null, hence the extra check. Otherwise snext is
            /// the last node reached through Next, and the chain continues from that node's
            /// CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode snext;

                Append(ref Enum, out snext, out Suc);

                // Check the next appends after converstion
                if (snext != null && snext.CurrThenBy != null && Suc)
                    snext.CurrThenBy.UpdateQuery(ref Enum, out Suc);

            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds the access to Application_Ref, either on the item parameter or, when nested,
            /// on the stored Provider.Accessor. It then gives Next the same parameter and the
            /// longer path before calling Next's (p, cac) overload.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    Expression ac;

                    // A new parameter is made only when no upstream node stored one, and that same
                    // object is then passed on to Next.
                    var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    if (Provider.Accessor == null)
                    {
                        ac = Expression.PropertyOrField(d, "Application_Ref");
                    }
                    else
                    {
                        ac = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
                    }

                    Next.Provider.p = d; // assume parameter remains the same
                    Next.Provider.Accessor = ac;

                    // Next's next and Suc become this method's outputs, so the caller sees the
                    // node at the end of the chain.
                    Next.Append<T>(d, ac, ref Enum, Asc, out next, out Suc);

                }

            }

            /// <summary>
            /// Records the incoming parameter and path on its own Provider, then adds one member to
            /// the path. For example, cac = d.UserRef becomes d.UserRef.Application_Ref before it
            /// goes to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    Provider.p = p; // assume parameter has already been set in the call for yeild return operation
                    Provider.Accessor = cac;

                    cac = Expression.PropertyOrField(cac, "Application_Ref");

                    Next.Provider.p = p; // assume parameter has already been set in the call for yeild return operation
                    Next.Provider.Accessor = cac;

                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Finds or adds the join Announcements.ApplicationID = Applications.ID, at the root or
            /// under the current reference. An entry is added only when none is found, which keeps
            /// at most one per MemberRef at each level; that is what SingleOrDefault needs in order
            /// not to throw. Repeated sort terms on the same reference reuse one join.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo sri;

                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

                    if (sri == null)
                    {
                        sri = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[] { "ID" },

                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Announcements",
                            CurrKeys_ = new string[] { "ApplicationID" },

                            MemberRef = "Application_Ref"
                        };

                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    // A nested reference is stored as a child of the current one and given a
                    // back-link to it, so GetRefPath can build the full path.
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

                    if (sri == null)
                    {
                        sri = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Applications",
                            JointKeys_ = new string[] { "ID" },

                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Announcements",
                            CurrKeys_ = new string[] { "ApplicationID" },

                            MemberRef = "Application_Ref"
                        };

                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }


                // Moves the join cursor to this reference. Later column nodes qualify their
                // columns with CurrentPath instead of the Announcements table.
                joins.CurrentRef = sri;
                sqlexpr.CurrentPath = sri.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// Follow-up choices are the sort options of the Application set, each marked not
            /// top-of-chain because they now sit beneath this reference.
            /// </summary>
            protected override void loadOptions()
            {
                var tokens = Application_RepoBase.GetSortOptions(true);
                var opts = new List<SortNode>();
                foreach (SortToken tk in tokens)
                {
                    opts.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                this._thenBys = opts.ToArray();
            }
        }
        /// <summary>
        /// Steps from an Announcement to its UserGroupRef. Ordering comes from the Next node, and
        /// in SQL the join matches Announcements.GroupID to UserGroups.ID.
        /// </summary>
        public class UserGroupRefSort : SortNode
        {
            /// <summary>
            /// When this is null, Append changes nothing and reports next as null.
            /// </summary>
            private SortNode _next = null;

            protected UserGroupRepoBase set = null;

            /// <summary>
            /// Both constructors mark the node as entity access and not top-of-chain.
            /// </summary>
            public UserGroupRefSort() { this.IsEntityAccess = true; this.IsTopChain = false; }
            public UserGroupRefSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsEntityAccess = true; this.IsItemNamed = isnamed; this.IsTopChain = false; }

            public override SortNode CreateNode()
            {
                return new UserGroupRefSort();
            }

            /// <summary>
            /// Copies the base node, then gives the copy this node's set reference.
            /// </summary>
            public override SortNode CreateCopy()
            {
                SortNode sn = (SortNode)base.CreateCopy();
                (sn as UserGroupRefSort).set = this.set;
                return sn;
            }

            public override string Name
            {
                get { return "UserGroupRef"; }
            }

            public override string Property
            {
                get { return "UserGroupRef"; }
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


            /// <summary>
            /// Null-checks snext because Append reports null when Next is missing; otherwise the
            /// chain continues from the last node's CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode snext;

                Append(ref Enum, out snext, out Suc);

                // Check the next appends after converstion
                if (snext != null && snext.CurrThenBy != null && Suc)
                    snext.CurrThenBy.UpdateQuery(ref Enum, out Suc);

            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }

            /// <summary>
            /// Builds d.UserGroupRef, or Accessor.UserGroupRef when nested, stores the parameter
            /// and path on Next.Provider, and lets Next append the real key.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    Expression ac;

                    var d = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    if (Provider.Accessor == null)
                    {
                        ac = Expression.PropertyOrField(d, "UserGroupRef");
                    }
                    else
                    {
                        ac = Expression.PropertyOrField(Provider.Accessor, "UserGroupRef");
                    }

                    Next.Provider.p = d; // assume parameter remains the same
                    Next.Provider.Accessor = ac;

                    // Direction and success come from Next, since this node adds no key of its
                    // own.
                    Next.Append<T>(d, ac, ref Enum, Asc, out next, out Suc);

                }

            }

            /// <summary>
            /// Adds UserGroupRef to the incoming path. For example, d.Application_Ref becomes
            /// d.Application_Ref.UserGroupRef for Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (this.Next != null)
                {
                    Provider.p = p; // assume parameter has already been set in the call for yeild return operation
                    Provider.Accessor = cac;

                    cac = Expression.PropertyOrField(cac, "UserGroupRef");

                    Next.Provider.p = p; // assume parameter has already been set in the call for yeild return operation
                    Next.Provider.Accessor = cac;

                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Reuses or adds a single GroupID-to-ID join entry for UserGroupRef at the current
            /// join level, then moves the cursor and path to it.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo sri;

                if (joins.CurrentRef == null)
                {
                    sri = joins.RefRoots.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();

                    if (sri == null)
                    {
                        sri = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserGroups",
                            JointKeys_ = new string[] { "ID" },

                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Announcements",
                            CurrKeys_ = new string[] { "GroupID" },

                            MemberRef = "UserGroupRef"
                        };

                        joins.RefRoots.Add(sri);
                    }
                }
                else
                {
                    // When nested, the entry goes under the current reference, with ParentRef
                    // linking back so the path includes every step.
                    sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();

                    if (sri == null)
                    {
                        sri = new SetRefInfo()
                        {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserGroups",
                            JointKeys_ = new string[] { "ID" },

                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "Announcements",
                            CurrKeys_ = new string[] { "GroupID" },

                            MemberRef = "UserGroupRef"
                        };

                        joins.CurrentRef.ChildRefs.Add(sri);
                        sri.ParentRef = joins.CurrentRef;
                    }
                }


                // From here on, column terms are qualified with this reference's path, which ends
                // in a dot.
                joins.CurrentRef = sri;
                sqlexpr.CurrentPath = sri.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// Offers the UserGroup set's sort options as follow-ups, each marked not top-of-chain.
            /// </summary>
            protected override void loadOptions()
            {
                var tokens = UserGroupRepoBase.GetSortOptions(true);
                var opts = new List<SortNode>();
                foreach (SortToken tk in tokens)
                {
                    opts.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                this._thenBys = opts.ToArray();
            }
        }
        public partial class UserRefSort : SortNode
        {
            /// <summary>
            /// The node that follows the UserRef step; a null value means the step adds no
            /// ordering.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Given to copies by CreateCopy.
            /// </summary>
            protected UserRepoBase set = null;

            /// <summary>
            /// Both constructors mark the node as entity access and not top-of-chain.
            /// </summary>
            public UserRefSort() { this.IsEntityAccess = true; this.IsTopChain = false; }
            public UserRefSort(bool nullable, bool wrapped, bool isnamed) { this.IsNullable = nullable; this.IsNullWrapped = wrapped; this.IsEntityAccess = true; this.IsItemNamed = isnamed; this.IsTopChain = false; }

            public override SortNode CreateNode()
            {
                return new UserRefSort();
            }

            /// <summary>
            /// Copies the base node, then gives the copy this node's set reference.
            /// </summary>
            public override SortNode CreateCopy()
            {
                SortNode sn = (SortNode)base.CreateCopy();
                (sn as UserRefSort).set = this.set;
                return sn;
            }

            public override string Name
            {
                get { return "UserRef"; }
            }

            public override string Property
            {
                get { return "UserRef"; }
            }

            /// <summary>
            /// Stores and returns any node, so the chain can continue on the referenced entity.
            /// </summary>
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


            /// <summary>
            /// Same flow as the other reference nodes: snext may be null, and the chain continues
            /// only when Suc is true and a CurrThenBy is selected.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode snext;

                Append(ref Enum, out snext, out Suc);

                // Check the next appends after converstion
                if ((snext != null && snext.CurrThenBy != null) && Suc)
                    snext.CurrThenBy.UpdateQuery(ref Enum, out Suc);

            }

            /// <summary>
            /// Passes a null Asc, so the ordering uses each node's own Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append(ref Enum, null, out next, out Suc);
            }
        }

        #endregion
    }
}
