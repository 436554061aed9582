/*
 * Builds ordering for user-association queries from a chain of sort nodes, either as LINQ
 * OrderBy/ThenBy calls on an IQueryable or IEnumerable, or as SQL ORDER BY text with joins. Scalar
 * nodes such as LastInteractSort and VotesSort order by one column of the UserAssociations set.
 * Reference nodes such as UserAssociationTypeRefSort and User_FromUserIDSort order by a column of
 * a related entity. They build the member access path, push it into their Next node's Provider,
 * and in SQL they register a join and set the alias path that the following scalar node prefixes.
 * Each node's loadOptions fills _thenBys with the nodes that may follow it in the chain.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;




#endregion


namespace GarreLix.RDB.Data.MembershipPlus {
    /// <summary>
    /// repository internals..
    /// </summary>
    public abstract partial class UserAssociationRepoBase : IJointSet {





        #region Sort Nodes


        public partial class LastInteractSort : SortNode {

            #region IQueryable/IEnumerable<T> Queries


            /// <summary>
            /// Adds LastInteract as a sort key using the node's own Provider state. When
            /// Provider.Accessor is set by an enclosing reference node, the key is read through
            /// that accessor rather than from the element itself. next is always this node, so a
            /// caller continues with this node's CurrThenBy.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = this;

				// An explicit Asc argument overrides the node's stored Ascending flag; null falls
				// back to it.
				bool Ascd = Asc.HasValue ? Asc.Value : this.Ascending;

                // Reusing Provider.p keeps one lambda parameter across the whole chain, so the
                // accessor expression and this lambda refer to the same ParameterExpression.
                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // The lambda is cast to a T -> DateTime? selector, so LastInteract must have that
                // exact type on the element or on the accessor's result for exp to be non-null.
                var exp = Expression.Lambda(Expression.PropertyOrField(
                    Provider.Accessor == null ? p : Provider.Accessor, "LastInteract"), new ParameterExpression[] { p }) as Expression<Func<T, DateTime?>>;

                // The compiled delegate is used only by the in-memory branches; the queryable
                // branches pass the expression tree so a LINQ provider can translate it.
                var fun = exp.Compile();

                // IOrderedQueryable is tested before IQueryable because every ordered queryable is
                // also a queryable. An already ordered source gets ThenBy, which keeps earlier
                // keys primary instead of replacing them.
                if (Enum is IOrderedQueryable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>) {
                    // An unordered queryable starts a new ordering with this key as the primary
                    // one.
                    if (Ascd) Enum = (Enum as IQueryable<T>).OrderBy(exp);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>) {
                    // In-memory sequences follow the same rule with the compiled delegate: ThenBy
                    // when already ordered, OrderBy otherwise.
                    if (Ascd) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fun);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fun);
                }
                else {
                    if (Ascd) Enum = Enum.OrderBy(fun);
					else Enum = Enum.OrderByDescending(fun);
                }
            }

            /// <summary>
            /// Called by a reference node with the chain's parameter p and the accessor expression
            /// cac leading to the related entity. The key becomes cac.LastInteract, for example
            /// d.SomeRef.LastInteract, under the same parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = this;

				bool Ascd = Asc.HasValue ? Asc.Value : this.Ascending;

                // Storing p lets later nodes in this chain reuse the same parameter through the
                // other overload.
                Provider.p = p;

                // Unlike the first overload, the member is taken from cac directly, ignoring
                // Provider.Accessor.
                var cexp = Expression.Lambda(Expression.PropertyOrField(cac, "LastInteract"), new ParameterExpression[] { p }) as Expression<Func<T, DateTime?>>;

                var cfun = cexp.Compile();

                if (Enum is IOrderedQueryable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedQueryable<T>).ThenBy(cexp);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(cexp);
                }
                else if (Enum is IQueryable<T>) {
                    if (Ascd) Enum = (Enum as IQueryable<T>).OrderBy(cexp);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(cexp);
                }
                else if (Enum is IOrderedEnumerable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(cfun);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(cfun);
                }
                else {
                    if (Ascd) Enum = Enum.OrderBy(cfun);
					else Enum = Enum.OrderByDescending(cfun);
                }
            }


            #endregion


            #region Sql Expression

            /// <summary>
            /// Appends this column to the ORDER BY text using the stored Ascending flag; the Asc
            /// override used by the LINQ overloads has no effect here.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {

                // A comma is written only when earlier keys exist. For example, an empty OrderExpr
                // gets no delimiter, while one already holding a key gets ", " before this one.
                var delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                // Without a preceding reference join, the column is qualified by the mapped schema
                // and the quoted UserAssociations table name. After a reference node has set
                // PathAppended, it is qualified by that join's alias path instead. With _elq and
                // _erq as [ and ], a CurrentPath of "X." gives "X.[LastInteract] DESC".
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(delim + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "LastInteract" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(delim + sqlexpr.CurrentPath + rspecs._elq + "LastInteract" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            } // By Sql.

            #endregion


            #region Sort Node Specs


            /// <summary>
            /// Builds the list of nodes that may follow this one: every other scalar column of
            /// UserAssociations, excluding LastInteract itself, plus the three reference sorts.
            /// </summary>
            protected override void loadOptions() {

                // The key and CreateDate columns are created with all flags false; the counter and
                // date columns pass true for the first two flags. In VotesSort's four-argument
                // constructor, these flags set IsNullable and IsNullWrapped.
                var nxts = new List<SortNode> {
                    new UserAssociationRepoBase.FromUserIDSort(false, false, false, false),
                    new UserAssociationRepoBase.ToUserIDSort(false, false, false, false),
                    new UserAssociationRepoBase.TypeIDSort(false, false, false, false),
                    new UserAssociationRepoBase.CreateDateSort(false, false, false, false),
                    new UserAssociationRepoBase.AssocCountSort(true, true, false, false),
                    new UserAssociationRepoBase.InteractCountSort(true, true, false, false),
                    new UserAssociationRepoBase.LastAssocSort(true, true, false, false),
                    new UserAssociationRepoBase.VotesSort(true, true, false, false)
                };


                #region Reference Member Sorts


                // Reference sorts let the chain continue into the related association type or
                // either related user.
                nxts.AddRange(new SortNode[] {
                    new UserAssociationRepoBase.UserAssociationTypeRefSort(false, false, false),
                    new UserAssociationRepoBase.User_FromUserIDSort(false, false, false),
                    new UserAssociationRepoBase.User_ToUserIDSort(false, false, false)
                });


                #endregion


                #region Configure Order Chaining


                // For a node nested below the top of a chain, every candidate is marked as non-top
                // as well.
                if (!IsTopChain) {

                    foreach (SortNode node in nxts) {
                        node.IsTopChain = false;
                    }

                    // The first CurrTableSortBase among the previous node's candidates is added,
                    // so a nested chain can return to a sort on the enclosing table.
                    if (PrevBy != null)
                        foreach (var prev in PrevBy.ThenBys) {

                            var cur = prev as CurrTableSortBase;

                            if (cur != null) {
                                nxts.Add(cur);
                                // Stopping at the first match adds at most one such node.
                                break;
                            }
                        }
                }

                #endregion


                // The list is frozen into _thenBys, the set of options offered after this node.
                _thenBys = nxts.ToArray();
            }


            #endregion
        } // End LastInteractSort Node.





        /// <summary>
        /// Sorts by the Votes column of UserAssociations. It is a leaf node: its Next is always
        /// null, so chaining continues only through CurrThenBy.
        /// </summary>
        public class VotesSort : SortNode {

            #region Constructors


            public VotesSort() {
            }


            /// <summary>
            /// Sets the nullability, null-wrapping and naming flags; IsBool keeps whatever the base
            /// type initializes it to.
            /// </summary>
            public VotesSort(bool nullable, bool wrapped, bool isnamed) {

                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }


            /// <summary>
            /// Four-flag form used by the loadOptions lists, in the order nullable, wrapped, bool,
            /// named.
            /// </summary>
            public VotesSort(bool nullable, bool wrapped, bool isbool, bool isnamed) {

                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }


            #endregion


            #region SortNode Implementation


            /// <summary>
            /// Returns a fresh node with default flags, without copying the flags of this instance.
            /// </summary>
            public override SortNode CreateNode() {

                return new VotesSort();
            }


            public override string Name {
                get { return "Votes"; }
            }


            public override string Property {
                get { return "Votes"; }
            }


            /// <summary>
            /// The setter discards its value, so attaching a Next to a scalar node has no effect.
            /// </summary>
            public override SortNode Next {
                get { return null; }
                set { ; }
            }

            #endregion


            #region IQueryable/IEnumerable<T> Queries

            /// <summary>
            /// Applies this key, then recursively applies the chosen follow-on node. Append sets
            /// node to this, so node is never null here.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {

                SortNode node;

                Append(ref Enum, out node, out Suc);

                // Recursion stops at the first node that reports failure or has no CurrThenBy.
                if (node.CurrThenBy != null && Suc == true)
                    node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }


            /// <summary>
            /// Shorthand that passes a null direction, so the node's own Ascending is used.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {

                Append(ref Enum, null, out next, out Suc);
            }


            /// <summary>
            /// Same flow as the LastInteract sort, but the key is Votes with an Int32? selector.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = this;

				bool Ascd = Asc.HasValue ? Asc.Value : this.Ascending;

                var p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                // The as-cast requires Votes to be typed int?; a member of another type would not
                // produce an Expression<Func<T, Int32?>>.
                var exp = Expression.Lambda(Expression.PropertyOrField(
                    Provider.Accessor == null ? p : Provider.Accessor, "Votes"), new ParameterExpression[] { p }) as Expression<Func<T, Int32?>>;

                var fun = exp.Compile();

                if (Enum is IOrderedQueryable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>) {
                    if (Ascd) Enum = (Enum as IQueryable<T>).OrderBy(exp);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fun);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fun);
                }
                else {
                    if (Ascd) Enum = Enum.OrderBy(fun);
					else Enum = Enum.OrderByDescending(fun);
                }
            }

            /// <summary>
            /// Reference-path form: orders by cac.Votes under the chain's parameter p, and records
            /// p in Provider.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = this;

				bool Ascd = Asc.HasValue ? Asc.Value : this.Ascending;

                Provider.p = p;

                var cexp = Expression.Lambda(Expression.PropertyOrField(cac, "Votes"), new ParameterExpression[] { p }) as Expression<Func<T, Int32?>>;

                var cfun = cexp.Compile();

                if (Enum is IOrderedQueryable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedQueryable<T>).ThenBy(cexp);
					else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(cexp);
                }
                else if (Enum is IQueryable<T>) {
                    if (Ascd) Enum = (Enum as IQueryable<T>).OrderBy(cexp);
					else Enum = (Enum as IQueryable<T>).OrderByDescending(cexp);
                }
                else if (Enum is IOrderedEnumerable<T>) {
                    if (Ascd) Enum = (Enum as IOrderedEnumerable<T>).ThenBy(cfun);
					else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(cfun);
                }
                else {
                    if (Ascd) Enum = Enum.OrderBy(cfun);
					else Enum = Enum.OrderByDescending(cfun);
                }
            }


            #endregion


            #region Sql Expression

            /// <summary>
            /// Writes Votes into ORDER BY, table-qualified or alias-qualified depending on
            /// PathAppended. For example, a second key appends ", …Votes ASC" when Ascending is
            /// true.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {

                var delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";

                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(delim + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "Votes" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(delim + sqlexpr.CurrentPath + rspecs._elq + "Votes" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            } // By Sql.

            #endregion


            #region Sort Node Specs

            /// <summary>
            /// Follow-on options mirror those of LastInteractSort: Votes is left out and
            /// LastInteract is offered instead.
            /// </summary>
            protected override void loadOptions() {

                var nxts = new List<SortNode> {
                    new UserAssociationRepoBase.FromUserIDSort(false, false, false, false),
                    new UserAssociationRepoBase.ToUserIDSort(false, false, false, false),
                    new UserAssociationRepoBase.TypeIDSort(false, false, false, false),
                    new UserAssociationRepoBase.CreateDateSort(false, false, false, false),
                    new UserAssociationRepoBase.AssocCountSort(true, true, false, false),
                    new UserAssociationRepoBase.InteractCountSort(true, true, false, false),
                    new UserAssociationRepoBase.LastAssocSort(true, true, false, false),
                    new UserAssociationRepoBase.LastInteractSort(true, true, false, false)
                };


                #region Reference Member Sorts


                nxts.AddRange(new SortNode[] {
                    new UserAssociationRepoBase.UserAssociationTypeRefSort(false, false, false),
                    new UserAssociationRepoBase.User_FromUserIDSort(false, false, false),
                    new UserAssociationRepoBase.User_ToUserIDSort(false, false, false)
                });


                #endregion


                #region Configure Order Chaining


                // Nested chains mark their candidates as non-top and re-offer one current-table
                // sort taken from the previous node's options.
                if (!IsTopChain) {

                    foreach (SortNode node in nxts) {
                        node.IsTopChain = false;
                    }

                    if (PrevBy != null)
                        foreach (var prev in PrevBy.ThenBys) {

                            var cur = prev as CurrTableSortBase;

                            if (cur != null) {
                                nxts.Add(cur);
                                break;
                            }
                        }
                }

                #endregion


                _thenBys = nxts.ToArray();
            }


            #endregion
        } // End VotesSort Node.





        #region References


        /// <summary>
        /// Reference node for the association type entity. It contributes no key itself: it extends
        /// the member path or the SQL join to UserAssociationTypes and hands the actual ordering to
        /// its Next node.
        /// </summary>
        public class UserAssociationTypeRefSort : SortNode {

            /// <summary>
            /// Both predicates match the same MemberRef. findJointOne searches root joins and
            /// findJointTwo searches child joins of the current join.
            /// </summary>
            private static Func<SetRefInfo, bool> findJointOne = (d => d.MemberRef == "UserAssociationTypeRef");
            private static Func<SetRefInfo, bool> findJointTwo = (d => d.MemberRef == "UserAssociationTypeRef");
            /// <summary>
            /// The node on the related entity that supplies the actual sort key; while it is null,
            /// Append adds nothing.
            /// </summary>
            private SortNode _next = null;

            /// <summary>
            /// Carried over by CreateCopy so a copied node keeps the same related repository
            /// reference.
            /// </summary>
            protected UserAssociationTypeRepoBase @set = null;


            #region Constructors


            /// <summary>
            /// Reference nodes are entity-access nodes and are never the top of a chain.
            /// </summary>
            public UserAssociationTypeRefSort() : base() {

                IsEntityAccess = true;
                IsTopChain = false;
            }


            public UserAssociationTypeRefSort(bool nullable, bool wrapped, bool isnamed) {

                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }


            #endregion


            #region Abstract Implementation

            public override SortNode CreateNode() {

                return new UserAssociationTypeRefSort();
            }


            public override SortNode CreateCopy() {

                var node = base.CreateCopy() as UserAssociationTypeRefSort;

                node.@set = @set;

                return node;
            }


            public override string Name {
                get { return "UserAssociationTypeRef"; }
            }


            public override string Property {
                get { return "UserAssociationTypeRef"; }
            }


            /// <summary>
            /// Unlike scalar nodes, Next is stored, so a chain can descend into the referenced
            /// entity.
            /// </summary>
            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }

            #endregion


            #region IQueryable/IEnumerable<T> Queries

            /// <summary>
            /// The node returned by Append is the leaf reached through Next, or null when no Next
            /// is set; the null check covers that case before continuing with CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {

                SortNode node;

                Append(ref Enum, out node, out Suc);

                if (node != null && node.CurrThenBy != null && Suc == true)
                    node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }


            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {

                Append(ref Enum, null, out next, out Suc);
            }


            /// <summary>
            /// Entry point when this reference is the first node of a path. It starts from the
            /// element parameter, or from an existing accessor, and navigates into
            /// UserAssociationTypeRef.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                // next stays null and Suc stays true when there is no Next, so the call is a no-op
                // that still reports success.
                next = null;

                if (Next != null) {

                    // Reuses the chain's parameter when one exists so all nested accessors share
                    // it.
                    var pe = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    // Builds d.UserAssociationTypeRef, or Accessor.UserAssociationTypeRef when an
                    // outer reference already navigated part of the path.
                    var ex = Expression.PropertyOrField(
                        Provider.Accessor == null ? pe : Provider.Accessor,
                        "UserAssociationTypeRef");

                    // The Next node is given the parameter and the navigation expression so its
                    // own selector reads through this reference.
                    Next.Provider.p = pe;
                    Next.Provider.Accessor = ex;

                    // Next's result becomes this call's next and Suc, so the caller continues from
                    // the leaf's options.
                    Next.Append(pe, ex, ref Enum, Asc, out next, out Suc);
                }
            }


            /// <summary>
            /// Nested form: records the incoming path in this node's Provider, then extends it by
            /// one member. For example, cac = d.A becomes d.A.UserAssociationTypeRef before it is
            /// passed to Next.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = null;

                if (Next != null) {
                    Provider.p = p;
                    Provider.Accessor = cac;

                    // cac is reassigned, so Next receives the extended path while Provider keeps
                    // the incoming one.
                    cac = Expression.PropertyOrField(cac, "UserAssociationTypeRef");

                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }


            #endregion


            #region Sql Expression

            /// <summary>
            /// Registers a join from UserAssociations.TypeID to UserAssociationTypes.ID in the join
            /// tree and makes it current, so the following scalar node writes its column against
            /// this join's alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {

                SetRefInfo joint;

                // No current join means this reference hangs directly off the root table, so the
                // join is kept among the tree roots.
                if (joins.CurrentRef == null) {

                    #region Table Specific Joins

                    // The lookup-before-add keeps at most one join per MemberRef at each level, so
                    // SingleOrDefault finds either that join or null, and repeated sorts on the
                    // same reference share one join.
                    joint = (joins.RefRoots.Where(findJointOne)).SingleOrDefault();

                    if (joint == null) {
                        // Join metadata: the joined set and its ID key, the current set and its
                        // TypeID key, and MemberRef for later lookups.
                        joint = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserAssociationTypes",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[] { "TypeID" },
                            MemberRef = "UserAssociationTypeRef"
                        };

                        joins.RefRoots.Add(joint);
                    }

					#endregion
                }
                else {

                    #region Reference Set Member Joins


                    // Inside an existing join, the reference is looked up and added among that
                    // join's children, producing a nested join path.
                    joint = (joins.CurrentRef.ChildRefs.Where(findJointTwo)).SingleOrDefault();

                    if (joint == null) {
                        joint = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserAssociationTypes",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[] { "TypeID" },
                            MemberRef = "UserAssociationTypeRef"
                        };

                        joins.CurrentRef.ChildRefs.Add(joint);
                        // The parent link lets the path of a nested join be built back to the
                        // root.
                        joint.ParentRef = joins.CurrentRef;
                    }

					#endregion
                }

                // Making this join current means a further reference node nests under it instead
                // of starting at the roots.
                joins.CurrentRef = joint;

                // Sets the alias prefix that the next scalar node's ToSql uses in place of the
                // table name, and flags that a path is active.
                sqlexpr.CurrentPath = joint.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

            } // By Sql.

            #endregion


            #region Sort Node Specs


            /// <summary>
            /// Offers every sort option of the association type repository as follow-on nodes,
            /// marked non-top because they run nested under this reference.
            /// </summary>
            protected override void loadOptions() {

                var sets = UserAssociationTypeRepoBase.GetSortOptions(true);
                var nodes = new List<SortNode>();

                foreach (var set in sets) {
                    nodes.Add(set.Node);
                    set.Node.IsTopChain = false;
                }

                _thenBys = nodes.ToArray();
            }


            #endregion
        } // End UserAssociationTypeRefSort.



        /// <summary>
        /// Reference node for the user named by FromUserID. It works like the association type
        /// reference, but navigates User_FromUserID and joins UserAssociations.FromUserID to
        /// Users.ID.
        /// </summary>
        public class User_FromUserIDSort : SortNode {

            /// <summary>
            /// Same predicate used for root joins and for child joins.
            /// </summary>
            private static Func<SetRefInfo, bool> findJointOne = (d => d.MemberRef == "User_FromUserID");
            private static Func<SetRefInfo, bool> findJointTwo = (d => d.MemberRef == "User_FromUserID");
            private SortNode _next = null;

            protected UserRepoBase @set = null;


            #region Constructors


            public User_FromUserIDSort() : base() {

                IsEntityAccess = true;
                IsTopChain = false;
            }


            public User_FromUserIDSort(bool nullable, bool wrapped, bool isnamed) {

                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }


            #endregion


            #region Abstract Implementation

            public override SortNode CreateNode() {

                return new User_FromUserIDSort();
            }


            public override SortNode CreateCopy() {

                var node = base.CreateCopy() as User_FromUserIDSort;

                node.@set = @set;

                return node;
            }


            public override string Name {
                get { return "User_FromUserID"; }
            }


            public override string Property {
                get { return "User_FromUserID"; }
            }


            public override SortNode Next {
                get { return _next; }
                set { _next = value; }
            }

            #endregion


            #region IQueryable/IEnumerable<T> Queries

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {

                SortNode node;

                Append(ref Enum, out node, out Suc);

                if (node != null && node.CurrThenBy != null && Suc == true)
                    node.CurrThenBy.UpdateQuery(ref Enum, out Suc);
            }


            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {

                Append(ref Enum, null, out next, out Suc);
            }


            /// <summary>
            /// Navigates into User_FromUserID from the parameter or from the outer accessor, then
            /// delegates to Next; with no Next it does nothing and reports success.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
                Suc = true;
                next = null;

                if (Next != null) {

                    var pe = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    var ex = Expression.PropertyOrField(
                        Provider.Accessor == null ? pe : Provider.Accessor,
                        "User_FromUserID");

                    Next.Provider.p = pe;
                    Next.Provider.Accessor = ex;

                    Next.Append(pe, ex, ref Enum, Asc, out next, out Suc);
                }
            }


            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {

                Suc = true;
                next = null;

                if (Next != null) {
                    Provider.p = p;
                    Provider.Accessor = cac;

                    cac = Expression.PropertyOrField(cac, "User_FromUserID");

                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;

                    Next.Append(p, cac, ref Enum, Asc, out next, out Suc);
                }
            }


            #endregion


            #region Sql Expression

            /// <summary>
            /// Finds or creates the Users join on FromUserID, at the root or under the current
            /// join, then makes it current and sets the alias path for the following column.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {

                SetRefInfo joint;

                if (joins.CurrentRef == null) {

                    #region Table Specific Joins

                    joint = (joins.RefRoots.Where(findJointOne)).SingleOrDefault();

                    if (joint == null) {
                        joint = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[] { "FromUserID" },
                            MemberRef = "User_FromUserID"
                        };

                        joins.RefRoots.Add(joint);
                    }

					#endregion
                }
                else {

                    #region Reference Set Member Joins


                    joint = (joins.CurrentRef.ChildRefs.Where(findJointTwo)).SingleOrDefault();

                    if (joint == null) {
                        joint = new SetRefInfo() {
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new string[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new string[] { "FromUserID" },
                            MemberRef = "User_FromUserID"
                        };

                        joins.CurrentRef.ChildRefs.Add(joint);
                        joint.ParentRef = joins.CurrentRef;
                    }

					#endregion
                }

                joins.CurrentRef = joint;

                sqlexpr.CurrentPath = joint.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

            } // By Sql.

            #endregion


            #region Sort Node Specs


            /// <summary>
            /// Follow-on options are all of the user repository's sort options, marked non-top.
            /// </summary>
            protected override void loadOptions() {

                var sets = UserRepoBase.GetSortOptions(true);
                var nodes = new List<SortNode>();

                foreach (var set in sets) {
                    nodes.Add(set.Node);
                    set.Node.IsTopChain = false;
                }

                _thenBys = nodes.ToArray();
            }


            #endregion
        } // End User_FromUserIDSort.



        public partial class User_ToUserIDSort : SortNode {

            /// <summary>
            /// Reference node for the user named by ToUserID. Its matching predicates, Next target
            /// and related user repository reference mirror those of User_FromUserIDSort.
            /// </summary>
            private static Func<SetRefInfo, bool> findJointOne = (d => d.MemberRef == "User_ToUserID");
            private static Func<SetRefInfo, bool> findJointTwo = (d => d.MemberRef == "User_ToUserID");
            private SortNode _next = null;

            protected UserRepoBase @set = null;


            #region Constructors


            /// <summary>
            /// Like the other reference nodes, it is an entity-access node and never the top of a
            /// chain.
            /// </summary>
            public User_ToUserIDSort() : base() {

                IsEntityAccess = true;
                IsTopChain = false;
            }


            public User_ToUserIDSort(bool nullable, bool wrapped, bool isnamed) {

                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
                IsTopChain = false;
            }


            #endregion
        }


        #endregion
		#endregion

	}
}
