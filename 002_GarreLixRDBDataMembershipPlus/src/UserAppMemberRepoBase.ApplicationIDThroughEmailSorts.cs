/*
 * Defines sort nodes for the UserAppMembers columns ApplicationID, UserID, Email and
 * AcceptChatInvitation, nested in the repository base. Each node orders a sequence by one named
 * member: it builds a lambda that reads that member, then uses ThenBy if the sequence is already
 * ordered and OrderBy otherwise, so nodes applied one after another stack into a multi-key sort.
 * ToSql writes the same key as a term in an ORDER BY string instead. loadOptions fills _thenBys
 * with the sort nodes that may follow this one. UpdateQuery applies the node and then passes
 * control to CurrThenBy while Suc stays true; Provider.p and Provider.Accessor are state shared
 * between calls.
 */
using System;
using System.Linq.Expressions;
using System.Linq;
using System.Collections.Generic;
using System.Dynamic;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserAppMemberRepoBase: IJointSet
    {
        public partial class ApplicationIDSort: SortNode
        {
            /// <summary>
            /// With Asc passed as null, the node's own Ascending property decides the direction.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
            { 
                Append<T>(ref Enum, null, out next, out Suc);
            }
            public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                // Suc is set to true on every path through this method, and next is this node, so
                // a caller continues the chain from this node's own CurrThenBy.
                Suc = true;
                next = this;

                // An explicit Asc overrides Ascending. For example, Asc=false with Ascending=true
                // sorts descending, and Asc=null with Ascending=false also sorts descending.
                var asc = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, String>> exp;
                // Reuses the parameter stored on Provider, which the path overload below sets, so
                // that an Accessor expression built on that parameter binds to the lambda created
                // here. When Provider.p is null, a new parameter named d of type T is made.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                Func<T, String> compfun;

                
                // With no Accessor, the key is read straight off the element (d =>
                // d.ApplicationID). With an Accessor, the member is read from that expression, so
                // the sort key can be reached through a path that starts at T.
                if (Provider.Accessor == null)
                {
                    // Expression.PropertyOrField throws ArgumentException if the type has no such
                    // member. If the member's type is not String, the inferred lambda is not
                    // Expression<Func<T,String>>, the as cast gives null, and the Compile call
                    // below throws.
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(p, "ApplicationID"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                else
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                // The compiled delegate serves the in-memory branches. The queryable branches pass
                // the expression tree itself so the query provider can translate it.
                compfun = exp.Compile();

                // The order of the type tests matters. IOrderedQueryable derives from IQueryable,
                // so it must be tested first. Otherwise an ordered query would go to OrderBy,
                // which replaces the earlier keys instead of adding to them.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else 
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    // The query is not ordered yet, so this key becomes the primary ordering.
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else 
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // In-memory ThenBy keeps the earlier keys. For example, a list already ordered
                    // by UserID ends up ordered by UserID and then ApplicationID.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else 
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else 
                {
                    // Any other sequence, such as a list or array, starts a fresh in-memory
                    // ordering. Enumerable.OrderBy is a stable sort, so elements with equal keys
                    // keep their input order.
                    if (asc)                    
                        Enum = Enum.OrderBy(compfun);
                    else 
                        Enum = Enum.OrderByDescending(compfun);
                }
            }

            /// <summary>
            /// Overload for sorting along a path. The caller supplies the lambda parameter p and an
            /// expression cac whose ApplicationID member is read. Provider.Accessor is not
            /// consulted here.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                var asc = Asc.HasValue ? Asc.Value : Ascending;
                // Writes p into the shared Provider, and it stays there after this call. Later
                // two-argument Append calls on nodes sharing this Provider then build their
                // lambdas on this same parameter.
                Provider.p = p;

                // cac must be built on p. Otherwise the lambda refers to a parameter it does not
                // declare, and Compile throws.
                Expression<Func<T, String>> exp = Expression.Lambda(
                    Expression.PropertyOrField(cac, "ApplicationID"), new ParameterExpression[] { p }
                ) as Expression<Func<T, String>>;

                // A delegate is compiled even when only the expression branches use the tree.
                Func<T, String> compfun = exp.Compile();

                // Same four-way dispatch as the other overload: tests for an ordered query, then a
                // query, then an ordered enumerable, then falls back to a plain enumerable.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compfun);
                    else
                        Enum = Enum.OrderByDescending(compfun);
                }
            }

            /// <summary>
            /// Builds an SQL ordering term instead of a LINQ one. The direction comes only from
            /// Ascending, because this method takes no Asc argument.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A separator is added only when earlier terms exist. For example, OrderExpr "x
                // ASC" becomes "x ASC, <term> DESC" when Ascending is false.
                var coma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                // Without a path, the column is qualified by the mapped schema and the
                // UserAppMembers table, with each identifier wrapped in the _elq/_erq quote
                // strings. With a path, CurrentPath is placed directly before the quoted column
                // name, with no dot added here.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Builds the list of sort nodes that may follow ApplicationID. Its own column is left
            /// out, so the same key is not offered twice in a row.
            /// </summary>
            protected override void loadOptions()
            {
                // Per-column flags are fixed here. For example, AcceptChatInvitation and
                // SearchListing are both marked IsBool and IsNullWrapped, while UserID and Email
                // are marked non-nullable.
                List<SortNode> options = new List<SortNode>
                { 
                    new UserIDSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new EmailSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new AcceptChatInvitationSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false},new AcceptLanguagesSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new IconLastModifiedSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new IconMimeSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new LastActivityDateSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new LastStatusChangeSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new MemberStatusSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new SearchListingSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false}
                };
                // Nodes for the two references. Their initializers leave IsBool unset.
                List<SortNode> fkeys = new List<SortNode> 
                { 
                    new Application_RefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false},new UserRefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false}
                };


                // Reference nodes come after the ten column nodes, giving twelve options before
                // the optional addition below.
                options.AddRange(fkeys);
                // this option is not top of the chain
                if(!IsTopChain)
                {
                    // Below the top of the chain, every follow-up option is also marked not-top.
                    // Each of them then takes this branch when it loads its own options.
                    foreach (var opt in options) 
                    {
                        var ops = opt as SortNode;
                        ops.IsTopChain = false;
                    }

                    // From the preceding node's ThenBys, only the first CurrTableSortBase is
                    // added, so at most thirteen options result.
                    if(PrevBy != null)
                    {
                        var thenBys = PrevBy.ThenBys;
                        foreach (var thenBy in thenBys)
                        {
                            var thBy = thenBy as SortNode;
                            if(thBy is CurrTableSortBase)
                            {
                                options.Add(thBy as SortNode);
                                // Stops after the first match, which keeps the list from gaining
                                // several such nodes.
                                break;
                            }
                        }
                    }
                }

                // Replaces _thenBys wholesale with a new array, and any earlier options are
                // dropped.
                _thenBys = options.ToArray();
            }
        }


        public partial class UserIDSort: SortNode
        {
            /// <summary>
            /// Parameterless constructor used by CreateNode and by the object initializers in the
            /// loadOptions methods.
            /// </summary>
            public UserIDSort() { }
            /// <summary>
            /// This overload leaves IsBool at its default value.
            /// </summary>
            public UserIDSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsItemNamed    = isnamed;
            }
            public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsBool         = isbool;
                this.IsItemNamed    = isnamed;
            }
            /// <summary>
            /// Returns a fresh node with default flags. The flags of this instance are not carried
            /// over.
            /// </summary>
            public override SortNode CreateNode() { return new UserIDSort(); }
            
            /// <summary>
            /// Name and Property are the same column name that is used in the lambda and in the SQL
            /// term.
            /// </summary>
            public override String Name { get { return "UserID"; } }
            public override String Property { get { return "UserID"; } }
            /// <summary>
            /// Next is always null and the setter discards any value, so chaining goes through
            /// CurrThenBy instead.
            /// </summary>
            public override SortNode Next 
            { 
                get { return null;  } 
                set
                {
                }
            }

            /// <summary>
            /// Applies this key in its default direction, then hands the sequence to CurrThenBy,
            /// which adds further keys because the sequence is now ordered. For example, UserID
            /// followed by Email gives OrderBy(UserID).ThenBy(Email).
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
            {
                SortNode node;
                Append<T>(ref Enum, out node, out Suc);

                // Since node is this, it is this node's own follow-up. The recursion stops once
                // CurrThenBy is null or Suc comes back false.
                if (node.CurrThenBy != null && Suc)
                    node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Same scheme as ApplicationIDSort but keyed on UserID. Provider.p and
            /// Provider.Accessor decide the lambda parameter and the member source.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                var asc = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, String>> exp;
                // Sharing Provider.p keeps the parameter consistent with an Accessor built on it.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                Func<T,String> compfun;

                if(Provider.Accessor == null)
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(p, "UserID"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                else 
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(Provider.Accessor, "UserID"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                
                // The compiled form is used only when Enum is not an IQueryable.
                compfun = exp.Compile();

                // Ordered queries are tested before plain ones, so that existing keys survive as
                // ThenBy.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else 
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else 
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else 
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else 
                {
                    if (asc)                    
                        Enum = Enum.OrderBy(compfun);
                    else 
                        Enum = Enum.OrderByDescending(compfun);
                }
            }
         
            /// <summary>
            /// Path overload for UserID. It ignores Provider.Accessor and stores p on Provider for
            /// later nodes.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                var asc = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;

                // A nullable or non-String UserID member would make the cast below yield null.
                Expression<Func<T, String>> exp = Expression.Lambda(
                    Expression.PropertyOrField(cac, "UserID"), new ParameterExpression[] { p }
                ) as Expression<Func<T, String>>;

                Func<T, String> compfun = exp.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compfun);
                    else
                        Enum = Enum.OrderByDescending(compfun);
                }
            }

            /// <summary>
            /// Emits the UserID ordering term, qualified by schema and table or prefixed by
            /// CurrentPath.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                // A comma is added only after an existing term.
                var coma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Same option set as ApplicationIDSort, with ApplicationIDSort in the place of
            /// UserIDSort.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> options = new List<SortNode>
                { 
                    new ApplicationIDSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new EmailSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new AcceptChatInvitationSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false},new AcceptLanguagesSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new IconLastModifiedSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new IconMimeSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new LastActivityDateSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new LastStatusChangeSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new MemberStatusSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new SearchListingSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false}
                };
                List<SortNode> fkeys = new List<SortNode> 
                { 
                    new Application_RefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false},new UserRefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false}
                };


                // Reference nodes are placed after the column nodes.
                options.AddRange(fkeys);
                // this option is not top of the chain
                if(!IsTopChain)
                {
                    foreach (var opt in options) 
                    {
                        var ops = opt as SortNode;
                        ops.IsTopChain = false;
                    }

                    // Adds the first current-table node offered by the preceding node, if there is
                    // one.
                    if(PrevBy != null)
                    {
                        var thenBys = PrevBy.ThenBys;
                        foreach (var thenBy in thenBys)
                        {
                            var thBy = thenBy as SortNode;
                            if(thBy is CurrTableSortBase)
                            {
                                options.Add(thBy as SortNode);
                                break;
                            }
                        }
                    }
                }

                // The finished option array replaces any previous one.
                _thenBys = options.ToArray();
            }
        }


        public partial class EmailSort: SortNode
        {
            /// <summary>
            /// Used by CreateNode and by the object initializers.
            /// </summary>
            public EmailSort() { }
            public EmailSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsItemNamed    = isnamed;
            }
            public EmailSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsBool         = isbool;
                this.IsItemNamed    = isnamed;
            }
            /// <summary>
            /// Returns a new EmailSort with default flags.
            /// </summary>
            public override SortNode CreateNode() { return new EmailSort(); }
            
            public override String Name { get { return "Email"; } }
            public override String Property { get { return "Email"; } }
            /// <summary>
            /// Next is always null and the setter ignores assignment.
            /// </summary>
            public override SortNode Next 
            { 
                get { return null;  } 
                set
                {
                }
            }

            /// <summary>
            /// Sorts by Email, then continues through CurrThenBy while Suc is true.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
            {
                SortNode node;
                Append<T>(ref Enum, out node, out Suc);

                if (node.CurrThenBy != null && Suc)
                    node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Email variant of the shared Append logic. The direction is Asc when given, else
            /// Ascending.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                var asc = Asc.HasValue ? Asc.Value : Ascending;

                Expression<Func<T, String>> exp;
                // Provider.p, when set, ties this lambda to the parameter used by Accessor.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                Func<T,String> compfun;

                if(Provider.Accessor == null)
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(p, "Email"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                else 
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(Provider.Accessor, "Email"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, String>>;
                }
                
                // Used by the two in-memory branches.
                compfun = exp.Compile();

                // Dispatch order keeps prior keys: ordered query, then query, then ordered
                // enumerable, then any enumerable.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else 
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else 
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else 
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else 
                {
                    if (asc)                    
                        Enum = Enum.OrderBy(compfun);
                    else 
                        Enum = Enum.OrderByDescending(compfun);
                }
            }
         
            /// <summary>
            /// Path overload for Email. It stores p on the shared Provider and reads Email from
            /// cac.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                var asc = Asc.HasValue ? Asc.Value : Ascending;
                Provider.p = p;

                Expression<Func<T, String>> exp = Expression.Lambda(
                    Expression.PropertyOrField(cac, "Email"), new ParameterExpression[] { p }
                ) as Expression<Func<T, String>>;

                Func<T, String> compfun = exp.Compile();

                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(compfun);
                    else
                        Enum = Enum.OrderByDescending(compfun);
                }
            }

            /// <summary>
            /// Emits the Email ordering term with ASC or DESC taken from Ascending.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                var coma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(coma + rspecs.mapSchema("dbo") + rspecs._elq + "UserAppMembers" + rspecs._erq + "." + rspecs._elq + "Email" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(coma + sqlexpr.CurrentPath + rspecs._elq + "Email" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Options after Email are the other nine columns plus the two reference nodes.
            /// </summary>
            protected override void loadOptions()
            {
                List<SortNode> options = new List<SortNode>
                { 
                    new ApplicationIDSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new UserIDSort {IsNullable=false, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new AcceptChatInvitationSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false},new AcceptLanguagesSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new IconLastModifiedSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new IconMimeSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new LastActivityDateSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new LastStatusChangeSort {IsNullable=true, IsNullWrapped=true, IsBool=false, IsItemNamed=false},new MemberStatusSort {IsNullable=true, IsNullWrapped=false, IsBool=false, IsItemNamed=false},new SearchListingSort {IsNullable=true, IsNullWrapped=true, IsBool=true, IsItemNamed=false}
                };
                List<SortNode> fkeys = new List<SortNode> 
                { 
                    new Application_RefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false},new UserRefSort {IsNullable=false, IsNullWrapped=false, IsItemNamed=false}
                };


                // Twelve entries at this point, and thirteen if a current-table node is found
                // below.
                options.AddRange(fkeys);
                // this option is not top of the chain
                if(!IsTopChain)
                {
                    foreach (var opt in options) 
                    {
                        var ops = opt as SortNode;
                        ops.IsTopChain = false;
                    }

                    if(PrevBy != null)
                    {
                        var thenBys = PrevBy.ThenBys;
                        foreach (var thenBy in thenBys)
                        {
                            var thBy = thenBy as SortNode;
                            if(thBy is CurrTableSortBase)
                            {
                                options.Add(thBy as SortNode);
                                break;
                            }
                        }
                    }
                }

                // Result replaces _thenBys.
                _thenBys = options.ToArray();
            }
        }


        public partial class AcceptChatInvitationSort: SortNode
        {
            public AcceptChatInvitationSort() { }
            public AcceptChatInvitationSort(bool nullable, bool wrapped, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsItemNamed    = isnamed;
            }
            public AcceptChatInvitationSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
            {
                this.IsNullable     = nullable;
                this.IsNullWrapped  = wrapped;
                this.IsBool         = isbool;
                this.IsItemNamed    = isnamed;
            }
            /// <summary>
            /// Fresh node with default flags.
            /// </summary>
            public override SortNode CreateNode() { return new AcceptChatInvitationSort(); }
            
            public override String Name { get { return "AcceptChatInvitation"; } }
            public override String Property { get { return "AcceptChatInvitation"; } }
            public override SortNode Next 
            { 
                get { return null;  } 
                set
                {
                }
            }

            /// <summary>
            /// Applies this key, then recurses along CurrThenBy.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
            {
                SortNode node;
                Append<T>(ref Enum, out node, out Suc);

                if (node.CurrThenBy != null && Suc)
                    node.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
            {
                Append<T>(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// Same flow as the other nodes, but the key type is Boolean? rather than String.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;

                // Asc overrides Ascending when it has a value.
                var asc = Asc.HasValue ? Asc.Value : Ascending;

                // Boolean? matches a nullable bool member. If the member were plain Boolean, the
                // inferred lambda type would differ and the as cast would give null.
                Expression<Func<T, Boolean?>> exp;
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                Func<T,Boolean?> compfun;

                // Accessor, when set, supplies the object whose AcceptChatInvitation member is
                // read.
                if(Provider.Accessor == null)
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(p, "AcceptChatInvitation"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, Boolean?>>;
                }
                else 
                {
                    exp = Expression.Lambda(
                        Expression.PropertyOrField(Provider.Accessor, "AcceptChatInvitation"), new ParameterExpression[] { p }
                    ) as Expression<Func<T, Boolean?>>;
                }
                
                // In memory, Comparer<bool?>.Default places null before false and false before
                // true when ascending.
                compfun = exp.Compile();

                // Query branches pass the tree, so how nulls are placed there depends on the
                // provider's translation.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(exp);
                    else 
                        Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(exp);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(exp);
                    else 
                        Enum = (Enum as IQueryable<T>).OrderByDescending(exp);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // Adds this key after any existing in-memory ordering.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(compfun);
                    else 
                        Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(compfun);
                }
                else 
                {
                    // Starts a new ordering for a sequence that is neither ordered nor queryable.
                    if (asc)                    
                        Enum = Enum.OrderBy(compfun);
                    else 
                        Enum = Enum.OrderByDescending(compfun);
                }
            }
        }
    }
}
