using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
#pragma warning restore 1591

namespace GarreLix.RDB.Data.MembershipPlus {
    #region BaseDataExType
    /// <summary>
    /// Represents the generated data access base class in the repository of 
    /// [<see cref="MemberNotification">MemberNotification</see>/<see cref="MemberNotificationSetDS">MemberNotificationSetDS</see>] 
    /// </summary>
    /// <remarks>
    /// Read this carefully as the coder of This class sumerizes the requirements here:
    /// <para>
    /// This type's design SHOULD NEVER BE MODIFIED manually! All modifications should take place
    /// in the derived classes accordingly. Thougth this will not ever be guaranteed or forced through 
    /// the reflection behavior, doing the right here is highly recommended!
    /// </para>
    /// <para>
    /// WARNING: THIS TYPE IS AUTO GENERATED CODE BY CECORGEN v1.001! NOT RECOMMENDED TO BE MODIFIED MANUALLY!
    /// </para>
    /// </remarks>
    public abstract partial class MemberNotificationRepoBase : IJointSet {

        #region Query Support

        #region QueryProviders

        #region MemberNotificationSetDS

        /// <summary>
        /// The <see cref="MemberNotification"/> query provider that provides the single navigation query
        /// </summary>
        public partial class QueryFromMemberNotificationTypeRef : QueryProvider {
            #region impl
			
            /// <summary>
            /// overridden just to ensure the lamda parameter is always set before any operations even on MemberNotification
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc) {
                IEnumerable<MemberNotification> Enum;
                SortNode last;
                suc = true;
                if (Sorter.Ascending)
                    Enum = Source is IQueryable<MemberNotification> ? Source.AsQueryable()
                            .Select(d => d) : Source.Select(d => d);
                else Enum = Source is IQueryable<MemberNotification> ? Source.AsQueryable()
                        .Select(d => d) : Source.Select(d => d);
                // The primary sort goes first so it becomes the OrderBy; every later node sees an
                // ordered source and adds a ThenBy.
                Sorter.Node.Append(ref Enum, Sorter.Ascending, out last, out suc);
                // A failed sort step ends the call with null, and suc stays false for the caller.
                if (!suc) return null;

                // The secondary sort chosen under the last primary node is applied next, before
                // any extra sort keys, so the key order matches the chain.
                if (last != null && last.CurrThenBy != null) {
                    last.CurrThenBy.UpdateQuery(ref Enum, out suc);
                    if (!suc) return null;
                }
                // Extra sort keys are appended in array order, each one becoming a further ThenBy
                // after the primary chain.
                if (_skeys != null && _skeys.Length > 0)
                    foreach (var key in _skeys) {
                        key.Node.Append(ref Enum, Sorter.Ascending, out last, out suc);
                        if (!suc) return null;
                    }

                Expression<Func<MemberNotification, bool>> AffPred = null;
                Func<MemberNotification, bool> pred0 = null;

                Func<MemberNotification, bool> native_ext_pred = null;

                ParameterExpression p;
                // The lambda parameter must be the one the current filter was built with;
                // otherwise AndAlso below would join bodies that refer to different parameters.
                if (_currFilter != null)
                    p = _currFilter.Parameters[0];
                else {
                    // The generated parameter is cached, so repeated calls on this provider build
                    // predicates over one shared parameter instance.
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    p = curr_lambda_para;
                }

                List<string> keys = new List<string>();
                if (_skeys != null)
                    foreach (var key in _skeys) keys.Add(key.Name);
                // The names of the extra sort keys are passed on so the paging predicates cover
                // the same columns, in the same order, as the sort built above.
                GenSeqPredicates(cntx, lastItem, keys.ToArray(), p, out AffPred, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                    if(AffPred != null) {
                        // Both filters are combined over the same parameter p, taken from
                        // _currFilter, so the merged body stays a single lambda that a LINQ
                        // provider can translate; a body built on a different parameter would not
                        // bind.
                        AffPred = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(AffPred.Body, _currFilter.Body), p);
                        // The in-memory form is kept alongside the expression form, so the same
                        // paging and filter rule applies when Source is a plain enumerable rather
                        // than an IQueryable.
                        native_ext_pred = d => pred0(d) && _currFilter0(d);
                    }
                    else {
                        // No paging predicate was produced, so the current filter alone decides
                        // which rows pass, in both its expression and compiled forms.
                        AffPred = _currFilter;
                        pred0 = _currFilter0;
                    }

                // With no paging predicate and no current filter, the ordered query is returned
                // unfiltered.
                if (AffPred != null)
                    if (Enum is IQueryable<MemberNotification>)
                        Enum = Enum.AsQueryable().Where(AffPred);
                    else Enum = Enum.Where(native_ext_pred ?? pred0);
                // The query is deferred; sorting and filtering run only when it is enumerated.
                return Enum;
            }
            #endregion
        }
        #endregion

        #region UserSetDS
        /// <summary>
        /// The <see cref="MemberNotification"/> query provider from <see cref="UserSetDS"/> that provides the many navigation query
        /// </summary>
        public class QueryFromUserRef : QueryProvider {

            /// <summary>
            /// The sort keys are shared with copies made by CreateCopy, not cloned.
            /// </summary>
            public QueryFromUserRef(SortToken[] keys) {
                _skeys = keys;
            }

            /// <summary>
            /// Returns the parent DataSet type ID, which is ["MemberNotificationSetDS"]
            /// </summary>
            public override String ParentSetTypeID {
                get {
                    return "MemberNotificationSetDS";
                }
            }


            /// <summary>
            /// Returns the Attached DataSet (as a child in many navigation) type ID, which is ["UserSetDS"]
            /// </summary>
            public override String SetTypeID {
                get {
                    return "UserSetDS";
                }
            }

            /// <summary>
            /// Creates the copy from this provider
            /// </summary>
            public override QueryGenerator CreateCopy() {
                // The copy keeps the same lambda parameter, so predicates and sorters built for
                // the copy bind to the same parameter object.
                return new QueryFromUserRef(_skeys) {
                    p = p,
                    _skeys = _skeys
                };
            }

			
            /// <summary>
            /// overridden just to ensure the lamda parameter is always set before any operations even on MemberNotification
            /// </summary>
            public override IEnumerable<MemberNotification> GenQuery(CallContext cntx, MemberNotification lastItem, out bool suc) {
                IEnumerable<MemberNotification> Enum;
                SortNode last;
                suc = true;
                if (Sorter.Ascending)
                    Enum = Source is IQueryable<MemberNotification> ? Source.AsQueryable()
                            .Select(d => d) : Source.Select(d => d);
                else Enum = Source is IQueryable<MemberNotification> ? Source.AsQueryable()
                        .Select(d => d) : Source.Select(d => d);
                Sorter.Node.Append(ref Enum, Sorter.Ascending, out last, out suc);
                if (!suc) return null;

                if (last != null && last.CurrThenBy != null) {
                    last.CurrThenBy.UpdateQuery(ref Enum, out suc);
                    if (!suc) return null;
                }
                if (_skeys != null && _skeys.Length > 0)
                    foreach (var key in _skeys) {
                        key.Node.Append(ref Enum, Sorter.Ascending, out last, out suc);
                        if (!suc) return null;
                    }

                Expression<Func<MemberNotification, bool>> AffPred = null;
                Func<MemberNotification, bool> pred0 = null;

                Func<MemberNotification, bool> native_ext_pred = null;

                ParameterExpression p;
                // Same rule as the type-reference provider: reuse the filter's parameter, so the
                // combined predicate has one parameter throughout.
                if (_currFilter != null)
                    p = _currFilter.Parameters[0];
                else {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(MemberNotification), "d");
                    p = curr_lambda_para;
                }

                List<string> keys = new List<string>();
                if (_skeys != null)
                    foreach (var key in _skeys) keys.Add(key.Name);
                // Paging predicates follow the extra key names in the order the sort keys were
                // appended above.
                GenSeqPredicates(cntx, lastItem, keys.ToArray(), p, out AffPred, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                    if(AffPred != null) {
                        // The paging predicate and the current filter are joined with AndAlso, so
                        // a row must pass both.
                        AffPred = Expression.Lambda<Func<MemberNotification, bool>>(Expression.AndAlso(AffPred.Body, _currFilter.Body), p);
                        native_ext_pred = d => pred0(d) && _currFilter0(d);
                    }
                    else {
                        AffPred = _currFilter;
                        pred0 = _currFilter0;
                    }

                // No filter and no paging predicate leaves the ordered query as it is.
                if (AffPred != null)
                    if (Enum is IQueryable<MemberNotification>)
                        Enum = Enum.AsQueryable().Where(AffPred);
                    else Enum = Enum.Where(native_ext_pred ?? pred0);
                return Enum;
            }
        }
        #endregion
        #endregion

        #region QuerySorter

        #region MemberNotificationSetDS
        #region Fields

        /// <summary>
        /// [ID] Sorter node. OrderBy default option
        /// </summary>
        public class IDSort : SortNode {
            #region Constructors

            /// <summary>
            /// Creates a simple IDSort node
            /// </summary>
            public IDSort() : base() {

            }

            /// <summary>
            /// Creates a IDSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            public IDSort(bool nullable, bool wrapped, bool isnamed) : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            /// <summary>
            /// Creates a IDSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            /// <param name="isbool">Whether to indicate this is a boolean column</param>
            public IDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            #endregion

            #region Implementation

            /// <summary>
            /// Creates a new sort node
            /// </summary>
            public override SortNode CreateNode() {
                return new IDSort();
            }

            /// <summary>
            /// Represents the associated name in the drop down list
            /// </summary>
            public override string Name {
                get {
                    return "ID";
                }
            }

            /// <summary>
            /// Represents the associated property of item in the UI, not the real typed property name
            /// </summary>
            public override string Property {
                get {
                    return "ID";
                }
            }

            /// <summary>
            /// Returns the next sort field
            /// </summary>
            public override SortNode Next {
                // ID has no fixed following field; a further order comes only through CurrThenBy.
                get {
                    return null;
                }
                set {
                }
            }

            /// <summary>
            /// Updates the query 
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                // The chosen secondary sort is applied only after this one succeeds, building the
                // chain recursively.
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            /// <summary>
            /// Appends the query with the sorter
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                Append(ref Enum, null, out next, out Suc);
            }
            
            /// <summary>
            /// Appends the query with the sorter with custom ascending flag
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Asc">The custom ascending flag</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, string>> prop;
                // A parameter shared with the provider is reused so this key selector can sit in
                // the same expression tree as the provider's filters; a fresh one is made only
                // when none is set.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                // With an accessor set, the ID is read through that path, as when the notification
                // is reached by navigation from another entity.
                if (Provider.Accessor == null)
                    prop = Expression.Lambda(Expression.PropertyOrField(p, "ID"), p) as Expression<Func<T, string>>;
                else
                    prop = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ID"), p) as Expression<Func<T, string>>;
                // The compiled delegate serves the in-memory branches; the expression form is kept
                // for IQueryable sources so it can be translated.
                var fprop = prop.Compile();
                // An already ordered source gets ThenBy, so this node adds a tie-breaker rather
                // than replacing the earlier order; the ordered check must come before the plain
                // IQueryable check.
                if (Enum is IOrderedQueryable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(prop);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(prop);
                else if (Enum is IQueryable<T>)
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(prop);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(prop);
                else if (Enum is IOrderedEnumerable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fprop);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fprop);
                else {
                    if (asc)
                        Enum = Enum.OrderBy(fprop);
                    else Enum = Enum.OrderByDescending(fprop);
                }
            }
            
            /// <summary>
            /// Appends the query with the sorter with custom ascending flag and another lambda expression context
            /// </summary>
            /// <param name="p">The custom lambda expression</param>
            /// <param name="cac">The lambda expression body</param>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Asc">The custom ascending flag</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                // The given parameter is stored on the provider, so later nodes and predicates
                // reuse it; this changes shared provider state.
                Provider.p = p;
                // The selector reads ID from the given body expression, which allows sorting on a
                // member reached by navigation.
                var prop = Expression.Lambda(Expression.PropertyOrField(cac, "ID"), p) as Expression<Func<T, string>>;
                var fprop = prop.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(prop);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(prop);
                else if (Enum is IQueryable<T>)
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(prop);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(prop);
                else if (Enum is IOrderedEnumerable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fprop);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fprop);
                else {
                    if (asc)
                        Enum = Enum.OrderBy(fprop);
                    else Enum = Enum.OrderByDescending(fprop);
                }
            }

            /// <summary>
            /// Translates this sort node in the entire sorter chain to [T-SQL] sql snippet with minimum escaping
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                // A separator is added only when an earlier node has already written an ORDER BY
                // term, so a chain yields a comma-separated list.
                string spliter = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without a joined path, the column is qualified by schema and table; with one, by
                // the current join path alias.
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(spliter + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(spliter + sqlexpr.CurrentPath + rspecs._elq + "ID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Loads the sort options
            /// </summary>
            protected override void loadOptions() {
                // These are the sort options offered after this one; the current column is left
                // out of its own list.
                List<SortNode> ThenBys = new List<SortNode>(
                        new SortNode[]{
                            new CreatedDateSort(false,false,false,false),
                            new PriorityLevelSort(false,false,false,false),
                            new TitleSort(false,false,false,false),
                            new ReadOnceSort(true,true,true,false),
                            new ReadCountSort(false,false,false,false),
                            new BoockmarkedSort(true,true,true,false),
                            new ProcessedSort(true,true,true,false),
                            new ProcessedDateSort(true,true,false,false),
                            new ApplicationIDSort(false,false,false,false),
                            new TypeIDSort(false,false,false,false),
                            new UserIDSort(false,false,false,false)
						}
                    );
                // Navigation sorts are appended after the plain columns, so the column options
                // keep their position in the list.
                ThenBys.AddRange(
                        new SortNode[]{
                            new Application_RefSort(false,false,false),
                            new MemberNotificationTypeRefSort(false,false,false),
                            new UserRefSort(false,false,false)
						}
                    );
                // Below the top of the chain, every option is marked as non-top, and one
                // current-table sort is carried over from the previous node.
                if (!IsTopChain) {
                    foreach (var node in ThenBys) {
                        var n = node;
                        n.IsTopChain = false;
                    }
                    if (PrevBy != null)
                        foreach (var pnode in PrevBy.ThenBys) {
                            var n = pnode;
                            // Only the first current-table sort of the previous node is taken, so
                            // at most one is added.
                            if (n is CurrTableSortBase) {
                                ThenBys.Add(n);
                                break;
                            }
                        }
                }
                _thenBys = ThenBys.ToArray();
            }
            #endregion
        }
        

        /// <summary>
        /// [CreatedDate] Sorter node
        /// </summary>
        public class CreatedDateSort : SortNode {
            #region Constructors

            /// <summary>
            /// Creates a simple CreatedDateSort node
            /// </summary>
            public CreatedDateSort() : base() {

            }

            /// <summary>
            /// Creates a CreatedDateSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            public CreatedDateSort(bool nullable, bool wrapped, bool isnamed) : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            /// <summary>
            /// Creates a CreatedDateSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            /// <param name="isbool">Whether to indicate this is a boolean column</param>
            public CreatedDateSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            #endregion

            #region Implementation

            /// <summary>
            /// Creates a new sort node
            /// </summary>
            public override SortNode CreateNode() {
                return new CreatedDateSort();
            }

            /// <summary>
            /// Represents the associated name in the drop down list
            /// </summary>
            public override string Name {
                get {
                    return "CreatedDate";
                }
            }

            /// <summary>
            /// Represents the associated property of item in the UI, not the real typed property name
            /// </summary>
            public override string Property {
                get {
                    return "CreatedDate";
                }
            }

            /// <summary>
            /// Returns the next sort field
            /// </summary>
            public override SortNode Next {
                get {
                    return null;
                }
                set {
                }
            }

            /// <summary>
            /// Updates the query 
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc) {
                SortNode n;
                this.Append<T>(ref Enum, out n, out Suc);
                // Each secondary sort is applied only if this step succeeded, which keeps the
                // chain in order.
                if (n.CurrThenBy != null && Suc)
                    n.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
            }

            /// <summary>
            /// Appends the query with the sorter
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc) {
                Append(ref Enum, null, out next, out Suc);
            }
            
            /// <summary>
            /// Appends the query with the sorter with custom ascending flag
            /// </summary>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Asc">The custom ascending flag</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, DateTime>> prop;
                // The shared provider parameter is reused so this selector fits the same
                // expression tree; a new one is made only when none is set.
                ParameterExpression p = Provider.p ?? Expression.Parameter(typeof(T), "d");
                if (Provider.Accessor == null)
                    prop = Expression.Lambda(Expression.PropertyOrField(p, "CreatedDate"), p) as Expression<Func<T, DateTime>>;
                else
                    prop = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreatedDate"), p) as Expression<Func<T, DateTime>>;
                var fprop = prop.Compile();
                // The ordered check comes first, so an ordered source gets ThenBy and keeps its
                // earlier sort.
                if (Enum is IOrderedQueryable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(prop);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(prop);
                else if (Enum is IQueryable<T>)
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(prop);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(prop);
                else if (Enum is IOrderedEnumerable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fprop);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fprop);
                else {
                    if (asc)
                        Enum = Enum.OrderBy(fprop);
                    else Enum = Enum.OrderByDescending(fprop);
                }
            }
            
            /// <summary>
            /// Appends the query with the sorter with custom ascending flag and another lambda expression context
            /// </summary>
            /// <param name="p">The custom lambda expression</param>
            /// <param name="cac">The lambda expression body</param>
            /// <param name="Enum">The query to be modified</param>
            /// <param name="Asc">The custom ascending flag</param>
            /// <param name="next">The newly generated node</param>
            /// <param name="Suc">Whether success or fail</param>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc) {
				Suc = true;
                next = this;
                bool asc = Asc.HasValue ? Asc.Value : Ascending;
                // The given parameter is stored on the provider for later nodes, which changes
                // shared state.
                Provider.p = p;
                var prop = Expression.Lambda(Expression.PropertyOrField(cac, "CreatedDate"), p) as Expression<Func<T, DateTime>>;
                var fprop = prop.Compile();
                if (Enum is IOrderedQueryable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(prop);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(prop);
                else if (Enum is IQueryable<T>)
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(prop);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(prop);
                else if (Enum is IOrderedEnumerable<T>)
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(fprop);
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(fprop);
                else {
                    if (asc)
                        Enum = Enum.OrderBy(fprop);
                    else Enum = Enum.OrderByDescending(fprop);
                }
            }

            /// <summary>
            /// Translates this sort node in the entire sorter chain to [T-SQL] sql snippet with minimum escaping
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins) {
                // The comma separator appears only after an earlier ORDER BY term.
                string spliter = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                if (!sqlexpr.PathAppended)
                    sqlexpr.OrderExpr.Append(spliter + rspecs.mapSchema("dbo") + rspecs._elq + "MemberNotifications" + rspecs._erq + "." + rspecs._elq + "CreatedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                else
                    sqlexpr.OrderExpr.Append(spliter + sqlexpr.CurrentPath + rspecs._elq + "CreatedDate" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
            }

            /// <summary>
            /// Loads the sort options
            /// </summary>
            protected override void loadOptions() {
                // The other columns and navigations follow as further sort options; CreatedDate
                // itself is left out.
                List<SortNode> ThenBys = new List<SortNode>(
                        new SortNode[]{
                            new IDSort(false,false,false,false),
                            new PriorityLevelSort(false,false,false,false),
                            new TitleSort(false,false,false,false),
                            new ReadOnceSort(true,true,true,false),
                            new ReadCountSort(false,false,false,false),
                            new BoockmarkedSort(true,true,true,false),
                            new ProcessedSort(true,true,true,false),
                            new ProcessedDateSort(true,true,false,false),
                            new ApplicationIDSort(false,false,false,false),
                            new TypeIDSort(false,false,false,false),
                            new UserIDSort(false,false,false,false)
						}
                    );
                ThenBys.AddRange(
                        new SortNode[]{
                            new Application_RefSort(false,false,false),
                            new MemberNotificationTypeRefSort(false,false,false),
                            new UserRefSort(false,false,false)
						}
                    );
                // For a non-top chain, the options are marked non-top and the first current-table
                // sort of the previous node is carried over.
                if (!IsTopChain) {
                    foreach (var node in ThenBys) {
                        var n = node;
                        n.IsTopChain = false;
                    }
                    if (PrevBy != null)
                        foreach (var pnode in PrevBy.ThenBys) {
                            var n = pnode;
                            if (n is CurrTableSortBase) {
                                ThenBys.Add(n);
                                break;
                            }
                        }
                }
                _thenBys = ThenBys.ToArray();
            }
            #endregion
        }
        

        /// <summary>
        /// [PriorityLevel] Sorter node
        /// </summary>
        public partial class PriorityLevelSort : SortNode {
            #region Constructors

            /// <summary>
            /// Creates a simple PriorityLevelSort node
            /// </summary>
            public PriorityLevelSort() : base() {

            }

            /// <summary>
            /// Creates a PriorityLevelSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            public PriorityLevelSort(bool nullable, bool wrapped, bool isnamed) : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsItemNamed = isnamed;
            }

            /// <summary>
            /// Creates a PriorityLevelSort node
            /// </summary>
            /// <param name="nullable">Whether to generate nullable conditions</param>
            /// <param name="wrapped">To indicate that the nulls to be treated as no difference</param>
            /// <param name="isbool">Whether to indicate this is a boolean column</param>
            public PriorityLevelSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
                : base() {
                IsNullable = nullable;
                IsNullWrapped = wrapped;
                IsBool = isbool;
                IsItemNamed = isnamed;
            }

            #endregion

            #region Implementation

            /// <summary>
            /// Creates a new sort node
            /// </summary>
            public override SortNode CreateNode() {
                return new PriorityLevelSort();
            }

            /// <summary>
            /// Represents the associated name in the drop down list
            /// </summary>
            public override string Name {
                get {
                    return "PriorityLevel";
                }
            }
            #endregion
        }
        #endregion
        #endregion

        #endregion

        #endregion
    }
    #endregion
}
