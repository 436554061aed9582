/*
 * Builds sort orderings for user-app-member records in two forms: LINQ OrderBy/ThenBy calls and
 * SQL ORDER BY text with the joins it needs. Column nodes such as SearchListingSort sort on one
 * column and list what may follow them. The Application_Ref and UserRef nodes step into a related
 * set: they extend a member-access expression, register a join, and pass the work to their Next
 * node. CurrTableSort steps back to the member table by clearing that path. State travels between
 * nodes through Provider.p, Provider.Accessor, SqlQueryExpr.CurrentPath/PathAppended and
 * SetRefTree.CurrentRef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAppMemberRepoBase : IJointSet
    {
        #region IntelliSignTreeTraversals

        #region SortNodes
		
		#region UserAppMember_SortNodes
		
        public partial class MemberStatusSort : SortNode
        {
             /// <summary>
             /// Fills _thenBys with the sorts that may follow a member-status sort. The list holds
             /// every other column of the set, including SearchListingSort, but not this column
             /// itself. The reference sorts come after the columns.
             /// </summary>
             protected override void loadOptions()
             {
                 List<SortNode> thenBys = new List<SortNode>(
                     new SortNode[] {
                 new ApplicationIDSort(false, false, false, false),
                 new UserIDSort(false, false, false, false),
                 new EmailSort(false, false, false, false),
                 new AcceptChatInvitationSort(true, true, true, false),
                 new AcceptLanguagesSort(true, false, false, false),
                 new IconLastModifiedSort(true, true, false, false),
                 new IconMimeSort(true, false, false, false),
                 new LastActivityDateSort(true, true, false, false),
                 new LastStatusChangeSort(true, true, false, false),
                 new SearchListingSort(true, true, true, false)}
                 );

                 // Reference sorts use the three-argument constructor, which sets no IsBool flag.
                 // They are added after the columns, so they appear last among the options.
                 thenBys.AddRange(new SortNode[] {
                 new Application_RefSort(false, false, false),
                 new UserRefSort(false, false, false)});
                
                 // A node below a reference step is not the head of a chain, so its options
                 // inherit that state.
                 if (!IsTopChain)
                 {
                     foreach (SortNode subnode in thenBys)
                         subnode.IsTopChain = false;

                     // Copies the first current-table node from the previous node's options into
                     // this list. That gives a chain inside a related set a way back to the member
                     // table. Only one is taken because of the break.
                     if (PrevBy != null)
                     {
                         foreach (SortNode subnode in PrevBy.ThenBys)
                         {
                             if (subnode is CurrTableSortBase)
                             {
                                 thenBys.Add(subnode);
                                 break;
                             }
                         }
                     }
                 }

                 // The list is frozen into an array only after all the conditional additions are
                 // done.
                 _thenBys = thenBys.ToArray();
             }
        }

        /// <summary>
        /// Sort node for the SearchListing column, a nullable bool. It is a leaf node: it orders
        /// the query itself and continues only through CurrThenBy, never through Next.
        /// </summary>
        [DataContract]
        public class SearchListingSort : SortNode
        {
            public SearchListingSort() { }

            /// <summary>
            /// Sets the null-handling and naming flags. IsBool keeps its default here.
            /// </summary>
            public SearchListingSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            /// <summary>
            /// This is the form used in the option lists, for example (true, true, true, false):
            /// nullable, null-wrapped, boolean, not named.
            /// </summary>
            public SearchListingSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            /// <summary>
            /// Returns a bare instance with default flags, unlike the flagged constructors used in
            /// the option lists.
            /// </summary>
            public override SortNode CreateNode()
            {
                return new SearchListingSort();
            }
                        
            public override string Name
            {
                get
                {
                    return "SearchListing";
                }
            }
            
            public override string Property 
            { 
                get
                {
                    return "SearchListing";
                }
            }
            
            /// <summary>
            /// A column sort has nothing below it, so Next is always null and any value assigned to
            /// it is dropped.
            /// </summary>
            public override SortNode Next 
            { 
                get
                {
                    return null;
                }

                set
                {
                }
            }

            /// <summary>
            /// Applies this sort, then lets the chosen follow-up sort (CurrThenBy) append its own
            /// ordering. Append always returns next as this node, so no null check on next is
            /// needed here. The follow-up runs only while every step reports success.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                Append<T>(ref Enum, out next, out Suc);

                // When there is no CurrThenBy, the recursion stops and Enum keeps the orderings
                // applied so far.
                if (next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, (bool?)null, out next, out Suc);
            }

            /// <summary>
            /// Orders by SearchListing. Asc overrides the node's own Ascending flag when it is
            /// given; for example, Asc = false gives descending order even if Ascending is true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                // Shadows the Ascending property, so the rest of the method uses the resolved
                // direction.
                bool Ascending = Asc != null ? (bool)Asc : this.Ascending;
                                                
                Expression<Func<T, bool?>> expr;
                // Reuses a parameter already placed on Provider by an enclosing reference node, so
                // one lambda parameter is shared along the chain. Otherwise a fresh parameter
                // named "d" is created.
                ParameterExpression param = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
                Func<T, bool?> exp;

                // Without an accessor the lambda is d => d.SearchListing. When a reference node
                // set an accessor, the property is read from it instead, for example d =>
                // d.UserRef.SearchListing. The cast to Expression<Func<T, bool?>> requires the
                // property to be typed bool?.
                if (Provider.Accessor == null)
                    expr = Expression.Lambda(Expression.PropertyOrField(param, "SearchListing"), param) as Expression<Func<T, bool?>>;
                else
                    expr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "SearchListing"), param) as Expression<Func<T, bool?>>; 

                // The compiled delegate serves in-memory sequences, while the expression tree is
                // kept for IQueryable sources so a query provider can translate it.
                exp = expr.Compile();

                // Checks run from most to least specific. An ordered queryable is also an
                // IQueryable, so testing IQueryable first would call OrderBy and discard the
                // earlier orderings instead of adding a ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (Ascending)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
                }
                else if (Enum is IQueryable<T>)
                {
                    // A queryable not yet ordered starts a new ordering, making this the primary
                    // sort key.
                    if (Ascending)
                        Enum = (Enum as IQueryable<T>).OrderBy(expr);
                    else
                          Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // In-memory sequences that are already ordered get a secondary key through the
                    // compiled delegate.
                    if (Ascending)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(exp);
                }
                else
                {
                    // Plain enumerables start a new in-memory ordering.
                    if (Ascending)
                        Enum = Enum.OrderBy(exp);
                    else
                        Enum = Enum.OrderByDescending(exp);
                }
            }

            /// <summary>
            /// Called by a reference node. p is the chain's shared parameter and cac is the member
            /// path built so far, so the lambda reads cac.SearchListing rather than
            /// d.SearchListing.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = this;
                bool Ascending = Asc != null ? (bool)Asc : this.Ascending;
      
                // Stores the shared parameter so any follow-up sort built from this node reuses
                // the same lambda parameter.
                Provider.p = p;

                // For example, with cac = d.Application_Ref this yields d =>
                // d.Application_Ref.SearchListing.
                Expression<Func<T, bool?>> expr = Expression.Lambda(Expression.PropertyOrField(cac, "SearchListing"), p) as Expression<Func<T, bool?>>;
                Func<T, bool?> exp = expr.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (Ascending)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (Ascending)
                        Enum = (Enum as IQueryable<T>).OrderBy(expr);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (Ascending)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(exp);
                }
                else
                {
                    if (Ascending)
                        Enum = Enum.OrderBy(exp);
                    else
                        Enum = Enum.OrderByDescending(exp);
                }
            }

            /// <summary>
            /// Adds this column to the ORDER BY clause, separated from earlier terms by a comma.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // For example, if the clause already holds one term, ", " comes before this one;
                // if the clause is empty, no separator is added.
                string sep = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                // With no reference path, the column is qualified with the mapped schema and the
                // UserAppMembers table, quoted with the specs' delimiters. After a reference node
                // has run ToSql, CurrentPath holds the join alias and that alias is used instead.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(sep + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "SearchListing" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(sep + sqlexpr.CurrentPath + rspecs._elq + "SearchListing" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }
            
            /// <summary>
            /// Same option list as the member-status sort, with MemberStatusSort in place of this
            /// column.
            /// </summary>
            protected override void loadOptions()
            {
                 List<SortNode> thenBys = new List<SortNode>(
                     new SortNode[] {
                 new ApplicationIDSort(false, false, false, false),
                 new UserIDSort(false, false, false, false),
                 new EmailSort(false, false, false, false),
                 new AcceptChatInvitationSort(true, true, true, false),
                 new AcceptLanguagesSort(true, false, false, false),
                 new IconLastModifiedSort(true, true, false, false),
                 new IconMimeSort(true, false, false, false),
                 new LastActivityDateSort(true, true, false, false),
                 new LastStatusChangeSort(true, true, false, false),
                 new MemberStatusSort(true, false, false, false)}
                 );

                 thenBys.AddRange(new SortNode[] {
                 new Application_RefSort(false, false, false),
                 new UserRefSort(false, false, false)});
                
				
                 // Under a reference step, every option is marked as not heading a chain.
                 if (!IsTopChain)
                 {
                     foreach (SortNode subnode in thenBys)
                         subnode.IsTopChain = false;

                     // Adds at most one current-table node taken from the previous node's options,
                     // so the chain can return to the member table.
                     if (PrevBy != null)
                     {
                         foreach (SortNode subnode in PrevBy.ThenBys)
                         {
                             if (subnode is CurrTableSortBase)
                             {
                                 thenBys.Add(subnode);
                                 break;
                             }
                         }
                     }
                 }
				
                 // Publishes the assembled options as this node's follow-up choices.
                 _thenBys = thenBys.ToArray();
            }
        }

        #endregion
		
		#region Application_Ref JointSet
        /// <summary>
        /// Reference node for the Application_Ref member. It extends the access path into the
        /// related application record and passes the ordering to the node in Next. It is never the
        /// head of a chain.
        /// </summary>
        [DataContract]
        public class Application_RefSort : SortNode
        {
            /// <summary>
            /// IsEntityAccess marks this node as navigating to a related entity rather than naming
            /// a column.
            /// </summary>
            public Application_RefSort() 
            { 
                IsEntityAccess = true;
				IsTopChain = false;
            }

            public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
            {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsEntityAccess = true;
                IsItemNamed = isnamed;
				IsTopChain = false;
            }
                        
            public override SortNode CreateNode()
            {
                return new Application_RefSort();
            }

            /// <summary>
            /// Copies the base fields and also carries over the set field, which the base copy does
            /// not know about.
            /// </summary>
            public override SortNode CreateCopy()
            {
                SortNode retobj = base.CreateCopy();
                (retobj as Application_RefSort).set = set;
                return retobj;
            }
            
            public override string Name
            {
                get
                {
                    return "Application_Ref";
                }
            }
            
            public override string Property 
            { 
                get
                {
                    return "Application_Ref";
                }
            }
            
            /// <summary>
            /// Backing store for Next, the node inside the related set that performs the actual
            /// sort.
            /// </summary>
            SortNode _next = null;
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
            /// Related-set handle that CreateCopy carries across copies.
            /// </summary>
            protected Application_RepoBase set = null;

            /// <summary>
            /// Unlike the column node, next can be null here, so it is checked before continuing
            /// with CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                Append<T>(ref Enum, out next, out Suc);

                // next is the node returned by the end of the Next chain. Its CurrThenBy, not this
                // node's, decides the follow-up.
                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, (bool?)null, out next, out Suc);
            }

            /// <summary>
            /// Builds the access path into the related entity and hands the sort to Next. If Next
            /// is null, nothing is ordered: Suc stays true and next stays null, so UpdateQuery
            /// stops.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                // next stays null unless the delegated Append sets it.
                next = null;
               
                if (Next != null)
                {
                    Expression expr;
                    // Uses the chain's shared parameter if there is one, so the inner lambda and
                    // any outer ordering refer to the same "d".
                    ParameterExpression param = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    // Starts the path at the parameter (d.Application_Ref), or extends a path an
                    // outer reference node already built.
                    if (Provider.Accessor == null)
                        expr = Expression.PropertyOrField(param, "Application_Ref");
                    else
                        expr = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");

                    // make sure all the subnodes gets updated correctly
                    Next.Provider.p = param;
                    // Next receives both the parameter and the extended path so that its own
                    // Append and later updates can rebuild the same access chain.
                    Next.Provider.Accessor = expr;
                    // Calls the path-taking overload, which makes the column node read the
                    // property from expr instead of from the parameter.
                    Next.Append<T>(param, expr, ref Enum, Asc, out next, out Suc);

                }
            }

            /// <summary>
            /// Used when this reference is itself reached through another reference. The incoming
            /// path cac is recorded, then extended by one member. For example, d.UserRef becomes
            /// d.UserRef.Application_Ref.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;

                if (Next != null)
                {
                    // Records the incoming parameter and path on this node's Provider before
                    // extending the path, so this node stays consistent with its parent.
                    Provider.p = p;
                    Provider.Accessor = cac;
                    // Only the local copy of cac is extended; the caller's expression object is
                    // not touched.
                    cac = Expression.PropertyOrField(cac, "Application_Ref");

                    // make sure all the subnodes gets updated correctly
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);

                }
            }
            
            /// <summary>
            /// Finds or creates the join to the Applications table for this reference, makes it the
            /// current join, and points CurrentPath at its alias. A later column node then
            /// qualifies with the alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jn;

                // With no current join, the reference is looked up among the root joins. Inside
                // another join, it is looked up among that join's children. The same reference
                // under different parents therefore gets separate joins.
                if (joins.CurrentRef == null)
                {
                    // check if this has been done before, if so we jsut continue from here
                    jn = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

                    // if this is the first time, then setup inner join
                    if (jn == null)
                    {
                        // The join condition pairs UserAppMembers.ApplicationID with
                        // Applications.ID, and both tables take the mapped "dbo" schema.
                        jn = new SetRefInfo();
                        jn.JointSetPath_ = rspecs.mapSchema("dbo");
                        jn.JointSetName_ = "Applications";
                        jn.JointKeys_ = new String[1] { "ID" };
                        jn.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jn.CurrSetName_ = "UserAppMembers";
                        jn.CurrKeys_ = new String[1] { "ApplicationID" };
                        jn.MemberRef = "Application_Ref";

                        // mark the current jointdef as this
                        joins.RefRoots.Add(jn);
                    }
                }
                else
                {
                    // Only one child per member name is ever added, so repeating a sort through
                    // the same reference reuses one join instead of joining twice.
                    jn = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();

                    // if this is the first time, then setup inner join
                    if (jn == null)
                    {
                        jn = new SetRefInfo();
                        jn.JointSetPath_ = rspecs.mapSchema("dbo");
                        jn.JointSetName_ = "Applications";
                        jn.JointKeys_ = new String[1] { "ID" };
                        jn.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jn.CurrSetName_ = "UserAppMembers";
                        jn.CurrKeys_ = new String[1] { "ApplicationID" };
                        jn.MemberRef = "Application_Ref";

                        // mark the current jointdef as this
                        joins.CurrentRef.ChildRefs.Add(jn);
                        // The parent link lets GetRefPath build an alias from the whole chain of
                        // joins.
                        jn.ParentRef = joins.CurrentRef;
                    }
                }

                // setup the current node as the one for the rest of the chain
                joins.CurrentRef = jn;

                // The trailing dot lets the column node add its quoted column name directly after
                // the alias.
                sqlexpr.CurrentPath = jn.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            /// <summary>
            /// The options after this reference are the sort options of the application set, taken
            /// from Application_RepoBase.
            /// </summary>
            protected override void loadOptions()
            {
                // Each token's Node object is stored directly in _thenBys, not copied.
                List<SortToken> opts = Application_RepoBase.GetSortOptions(true);
                List<SortNode> ret = new List<SortNode>();

                foreach (SortToken tk in opts)
                {
                    ret.Add(tk.Node);
                    // Options reached through a reference never head a chain, which changes how
                    // their own loadOptions builds its list.
                    tk.Node.IsTopChain = false;
                }
                
                _thenBys = ret.ToArray();
            }
        }
        #endregion

        #region User_Ref JointSet
        /// <summary>
        /// Reference node for the UserRef member. It mirrors Application_RefSort, but navigates to
        /// the related user record and joins the Users table on UserID.
        /// </summary>
        [DataContract]
        public class UserRefSort : SortNode
        {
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
                SortNode retobj = base.CreateCopy();
                (retobj as UserRefSort).set = set;
                return retobj;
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
            
            SortNode _next = null;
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
            /// Related-set handle that CreateCopy carries across copies.
            /// </summary>
            protected UserRepoBase set = null;

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                Append<T>(ref Enum, out next, out Suc);

                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, (bool?)null, out next, out Suc);
            }

            /// <summary>
            /// Builds d.UserRef, or extends an existing accessor, and delegates to Next. If Next is
            /// null, nothing is ordered and next stays null.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
               
                if (Next != null)
                {
                    Expression expr;
                    ParameterExpression param = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;

                    if (Provider.Accessor == null)
                        expr = Expression.PropertyOrField(param, "UserRef");
                    else
                        expr = Expression.PropertyOrField(Provider.Accessor, "UserRef");

                    // make sure all the subnodes gets updated correctly
                    Next.Provider.p = param;
                    Next.Provider.Accessor = expr;
                    Next.Append<T>(param, expr, ref Enum, Asc, out next, out Suc);

                }
            }

            /// <summary>
            /// Nested form: records the incoming parameter and path, then extends the path by
            /// UserRef before passing it to Next.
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

                    // make sure all the subnodes gets updated correctly
                    Next.Provider.p = p;
                    Next.Provider.Accessor = cac;
                    Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);

                }
            }
            
            /// <summary>
            /// Finds or creates the Users join, either among the root joins or among the current
            /// join's children, and sets it as current so later column sorts use its alias.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                SetRefInfo jn;

                if (joins.CurrentRef == null)
                {
                    // check if this has been done before, if so we jsut continue from here
                    jn = joins.RefRoots.Where(d => d.MemberRef == "UserRef").SingleOrDefault();

                    // if this is the first time, then setup inner join
                    if (jn == null)
                    {
                        jn = new SetRefInfo();
                        jn.JointSetPath_ = rspecs.mapSchema("dbo");
                        jn.JointSetName_ = "Users";
                        jn.JointKeys_ = new String[1] { "ID" };
                        jn.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jn.CurrSetName_ = "UserAppMembers";
                        // The join condition pairs UserAppMembers.UserID with Users.ID.
                        jn.CurrKeys_ = new String[1] { "UserID" };
                        jn.MemberRef = "UserRef";

                        // mark the current jointdef as this
                        joins.RefRoots.Add(jn);
                    }
                }
                else
                {
                    jn = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserRef").SingleOrDefault();

                    // if this is the first time, then setup inner join
                    if (jn == null)
                    {
                        jn = new SetRefInfo();
                        jn.JointSetPath_ = rspecs.mapSchema("dbo");
                        jn.JointSetName_ = "Users";
                        jn.JointKeys_ = new String[1] { "ID" };
                        jn.CurrSetPath_ = rspecs.mapSchema("dbo");
                        jn.CurrSetName_ = "UserAppMembers";
                        jn.CurrKeys_ = new String[1] { "UserID" };
                        jn.MemberRef = "UserRef";

                        // mark the current jointdef as this
                        joins.CurrentRef.ChildRefs.Add(jn);
                        jn.ParentRef = joins.CurrentRef;
                    }
                }

                // setup the current node as the one for the rest of the chain
                joins.CurrentRef = jn;

                sqlexpr.CurrentPath = jn.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
            }

            protected override void loadOptions()
            {
                List<SortToken> opts = UserRepoBase.GetSortOptions(true);
                List<SortNode> ret = new List<SortNode>();

                foreach (SortToken tk in opts)
                {
                    ret.Add(tk.Node);
                    tk.Node.IsTopChain = false;
                }
                
                _thenBys = ret.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Node that returns a chain to the member table itself. Once it has run, later column
        /// sorts read properties straight from the parameter, and later SQL columns use the table
        /// name again.
        /// </summary>
        [DataContract]
        public class CurrTableSort : CurrTableSortBase
        {
             /// <summary>
             /// Identifies which set this current-table node returns to.
             /// </summary>
             public override string SetTypeID
              {
                  get
                  {
                      return "UserAppMemberSetDS";
                  }
              }
            
            /// <summary>
            /// Unlike column nodes, this node sets no nullability or naming flags.
            /// </summary>
            public CurrTableSort() { IsEntityAccess = true; }
                        
            public override string Name
            {
                get
                {
                    return "CurrentTable";
                }
            }
            
            public override string Property 
            { 
                get
                {
                    return "CurrentTable";
                }
            }
            
            SortNode _next = null;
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

            public override SortNode CreateNode()
            {
                return new CurrTableSort();
            }

            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
            {
                SortNode next;

                Append<T>(ref Enum, out next, out Suc);

                if (next != null && next.CurrThenBy != null && Suc)
                    next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
            {
                Append<T>(ref Enum, (bool?)null, out next, out Suc);
            }

            /// <summary>
            /// Passes the ordering to Next with the accessor cleared and the shared parameter kept,
            /// so the next node builds d.Column instead of a path through a reference.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                if (Next != null)
                {
                    Next.Provider.p = Provider.p;
                    // Clearing the accessor is what undoes any reference path built earlier in the
                    // chain.
                    Next.Provider.Accessor = null;
                    Next.Append<T>(ref Enum, Asc, out next, out Suc);
                }
             }

            /// <summary>
            /// The incoming path cac is ignored, and only the parameter is passed on, because the
            /// chain is back at the member table.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
            {
                Suc = true;
                next = null;
                 if(Next != null)
                {
                    Next.Provider.p = p;
                    Next.Provider.Accessor = null;
                    // Calls the plain overload so the next node builds its own accessor from the
                    // parameter.
                    Next.Append<T>(ref Enum, Asc, out next, out Suc);
                }
            }

            /// <summary>
            /// Resets the join state and path, so the next column qualifies with the UserAppMembers
            /// table and the next reference creates or reuses a root join.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                joins.CurrentRef = null;
                sqlexpr.CurrentPath = "";
                sqlexpr.PathAppended = false;
            }

            /// <summary>
            /// This node adds no follow-up options of its own.
            /// </summary>
            protected override void loadOptions() { }
        }
        #endregion
        #endregion
    }
}
