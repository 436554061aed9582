/*
 * Nested query providers of UserAssociationRepoBase turn a Source sequence of UserAssociation
 * entities into an ordered, filtered query, and FromUserIDSort supplies the FromUserID ordering
 * step both for LINQ and for SQL text. Each GenQuery applies a primary ordering, appends further
 * sort nodes, asks GenSeqPredicates for a predicate built from the last item and the sort key
 * names, ANDs it with any current filter and applies it with Where. Each ordering and filtering
 * step is done as an expression tree when the sequence is an IQueryable and as a compiled delegate
 * otherwise. When a step reports failure through its out flag, GenQuery returns null with that
 * flag false. FromUserIDSort reads and sets the lambda parameter Provider.p on its Provider.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using GarreLix.RDB;
using GarreLix.RDB.Data;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    using Entity = UserAssociation;
    public abstract partial class UserAssociationRepoBase : IJointSet
    {
        public partial class QueryFromVotes : QueryProvider
        {
            /// <summary>
            /// Orders Source by Votes first, so every later sort node becomes a secondary key; the
            /// result is null whenever suc comes back false.
            /// </summary>
            public override IEnumerable<Entity> GenQuery(CallContext cntx, Entity lastItem, out Boolean suc)
            {
                IEnumerable<Entity> query;
                suc = true;
                // Both branches do the same thing and differ only in direction; the IQueryable
                // test keeps the ordering as an expression tree instead of switching to in-memory
                // LINQ.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).OrderBy(d => d.Votes);
                    else query = Source.OrderBy(d => d.Votes);
                }
                else
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).OrderByDescending(d => d.Votes);
                    else query = Source.OrderByDescending(d => d.Votes);
                }
                // A pending then-by on the sorter is applied straight after the Votes ordering,
                // before any extra key from _keys.
                if (Sorter.CurrThenBy != null)
                {
                    Sorter.CurrThenBy.Node.UpdateQuery(ref query, out suc);
                    if (!suc)
                        return null;
                }
                // Only the then-by entries whose Name is listed in _keys are candidates for extra
                // ordering.
                if (_keys != null && _keys.Length > 0)
                {
                    var _tbs = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                    var fndpath = Sorter.ForwardPath;
                    foreach (var item in _tbs)
                    {
                        // An entry that accesses an entity, or that follows one which does, is
                        // skipped and never ordered here.
                        if (item.IsEntityAccess || (item.PrevBy != null && item.PrevBy.IsEntityAccess))
                            continue;
                        var found = false;
                        // A key already on the sorter's ForwardPath is not appended again. For
                        // example, with _keys = {A, B} and A on the path, only B is added.
                        foreach (var p in fndpath)
                        {
                            if (p.Name == item.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // The appended key takes the sorter's current direction, and Append is
                            // given Sorter.Ascending explicitly, so it sorts the same way as the
                            // Votes ordering.
                            item.CurrDir = Sorter.CurrDir;
                            SortNode currby;
                            item.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                            if (!suc)
                                return null;
                        }
                    }
                }
                // pred is the expression form of the filter for IQueryable sources; pred0 and
                // collpred are the delegate forms for in-memory sequences.
                Expression<Func<Entity, Boolean>> pred;
                Func<Entity, Boolean> pred0 = null;
                Func<Entity, Boolean> collpred = null;
                ParameterExpression exproot;
                // With a current filter, its own parameter becomes the root, so the generated
                // predicate and the filter body refer to the same ParameterExpression and can be
                // joined under one lambda; otherwise one parameter is created once and cached in
                // curr_lambda_para.
                if (_currFilter != null) exproot = _currFilter.Parameters[0];
                else exproot = curr_lambda_para != null ? curr_lambda_para : curr_lambda_para = Expression.Parameter(typeof(Entity), "d");
                // Builds the predicate for lastItem and the key names in both expression and
                // delegate form.
                GenSeqPredicates(cntx, lastItem, _keys, exproot, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        // AndAlso joins the two bodies under the shared root parameter; building
                        // it with any other parameter would leave the filter body bound to a
                        // parameter the lambda does not declare.
                        pred = Expression.Lambda<Func<Entity, Boolean>>(Expression.AndAlso(pred.Body, _currFilter.Body), exproot);
                        // The delegate twin of the combined expression, used when the query is not
                        // an IQueryable.
                        collpred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // With no generated predicate the current filter is applied on its own;
                        // collpred stays null, so pred0 is the delegate used below.
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // With neither a generated predicate nor a current filter, the query is returned
                // ordered but unfiltered.
                if (pred != null)
                {
                    // An IQueryable gets the expression, which its provider can translate; any
                    // other sequence gets the delegate.
                    if (query is IQueryable<Entity>)
                        query = (query as IQueryable<Entity>).Where(pred);
                    else query = query.Where(collpred != null ? collpred : pred0);
                }
                return query;
            }
        }
        /// <summary>
        /// Provider whose ordering comes entirely from the sorter's node chain and the sort tokens
        /// in _skeys, rather than from a fixed column.
        /// </summary>
        public class QueryFromUserAssociationTypeRef : QueryProvider
        {
            public override string SetTypeID { get { return "UserAssociationTypeSetDS"; } }
            public override string ParentSetTypeID { get { return "UserAssociationSetDS"; } }
            /// <summary>
            /// The sort tokens are stored as given; null is allowed and treated as no extra keys.
            /// </summary>
            public QueryFromUserAssociationTypeRef(SortToken[] keys) { _skeys = keys; }
            /// <summary>
            /// The copy shares the same _skeys array and lambda parameter p, so a change to either
            /// affects both instances.
            /// </summary>
            public override QueryGenerator CreateCopy() { return new QueryFromUserAssociationTypeRef(_skeys) { p = p, _skeys = _skeys }; }
            public override IEnumerable<Entity> GenQuery(CallContext cntx, Entity lastItem, out Boolean suc)
            {
                IEnumerable<Entity> query;
                suc = true;
                // Both branches only wrap Source in an identity Select; no ordering is applied at
                // this stage.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                SortNode currby;
                // The sorter's own node supplies the first ordering key and reports through currby
                // the node whose pending then-by must follow it.
                Sorter.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                if (!suc) return null;
                // A pending then-by on the returned node is applied right after it, before the
                // _skeys tokens.
                if (currby != null && currby.CurrThenBy != null)
                {
                    currby.CurrThenBy.UpdateQuery(ref query, out suc);
                    if (!suc) return null;
                }
                // Each token is appended in array order with the sorter's direction, so earlier
                // tokens take precedence in the sort.
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (var item in _skeys)
                    {
                        item.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Entity, Boolean>> pred;
                Func<Entity, Boolean> pred0 = null;
                Func<Entity, Boolean> collpred = null;
                ParameterExpression exproot;
                if (_currFilter != null) exproot = _currFilter.Parameters[0];
                else exproot = curr_lambda_para != null ? curr_lambda_para : curr_lambda_para = Expression.Parameter(typeof(Entity), "d");
                
                // The token names are passed as strings; a null _skeys becomes an empty name array
                // instead of failing.
                List<string> strl = new List<string>();
                foreach (var item in _skeys ?? new SortToken[0])
                    strl.Add(item.Name);
                // Predicate building and filter combining from here on follow the same steps as in
                // QueryFromVotes.
                GenSeqPredicates(cntx, lastItem, strl.ToArray(), exproot, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                // When both exist, the generated predicate and the current filter are ANDed;
                // otherwise the filter is used alone.
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Entity, Boolean>>(Expression.AndAlso(pred.Body, _currFilter.Body), exproot);
                        collpred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                // The expression form is used for IQueryable sequences and the delegate form for
                // all others.
                if (pred != null)
                {
                    if (query is IQueryable<Entity>)
                        query = (query as IQueryable<Entity>).Where(pred);
                    else query = query.Where(collpred != null ? collpred : pred0);
                }
                return query;
            }
        }
        /// <summary>
        /// Same sequence of steps as QueryFromUserAssociationTypeRef; only the set type IDs it
        /// reports differ.
        /// </summary>
        public class QueryFromUser_FromUserID : QueryProvider
        {
            public override string SetTypeID { get { return "UserSetDS"; } }
            public override string ParentSetTypeID { get { return "UserAssociationSetDS"; } }
            public QueryFromUser_FromUserID(SortToken[] keys) { _skeys = keys; }
            public override QueryGenerator CreateCopy() { return new QueryFromUser_FromUserID(_skeys) { p = p, _skeys = _skeys }; }
            /// <summary>
            /// Returns null when any sort append or predicate step sets suc to false.
            /// </summary>
            public override IEnumerable<Entity> GenQuery(CallContext cntx, Entity lastItem, out Boolean suc)
            {
                IEnumerable<Entity> query;
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                SortNode currby;
                Sorter.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                if (!suc) return null;
                if (currby != null && currby.CurrThenBy != null)
                {
                    currby.CurrThenBy.UpdateQuery(ref query, out suc);
                    if (!suc) return null;
                }
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (var item in _skeys)
                    {
                        item.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Entity, Boolean>> pred;
                Func<Entity, Boolean> pred0 = null;
                Func<Entity, Boolean> collpred = null;
                ParameterExpression exproot;
                if (_currFilter != null) exproot = _currFilter.Parameters[0];
                else exproot = curr_lambda_para != null ? curr_lambda_para : curr_lambda_para = Expression.Parameter(typeof(Entity), "d");
                
                List<string> strl = new List<string>();
                foreach (var item in _skeys ?? new SortToken[0])
                    strl.Add(item.Name);
                GenSeqPredicates(cntx, lastItem, strl.ToArray(), exproot, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Entity, Boolean>>(Expression.AndAlso(pred.Body, _currFilter.Body), exproot);
                        collpred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (query is IQueryable<Entity>)
                        query = (query as IQueryable<Entity>).Where(pred);
                    else query = query.Where(collpred != null ? collpred : pred0);
                }
                return query;
            }
        }
        /// <summary>
        /// Reports the same set type IDs as QueryFromUser_FromUserID and builds its query in the
        /// same steps.
        /// </summary>
        public class QueryFromUser_ToUserID : QueryProvider
        {
            public override string SetTypeID { get { return "UserSetDS"; } }
            public override string ParentSetTypeID { get { return "UserAssociationSetDS"; } }
            public QueryFromUser_ToUserID(SortToken[] keys) { _skeys = keys; }
            public override QueryGenerator CreateCopy() { return new QueryFromUser_ToUserID(_skeys) { p = p, _skeys = _skeys }; }
            /// <summary>
            /// Ordering comes from Sorter.Node, then its pending then-by, then each token in
            /// _skeys; filtering comes from GenSeqPredicates ANDed with any current filter.
            /// </summary>
            public override IEnumerable<Entity> GenQuery(CallContext cntx, Entity lastItem, out Boolean suc)
            {
                IEnumerable<Entity> query;
                suc = true;
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                else
                {
                    if (Source is IQueryable<Entity>)
                        query = (Source as IQueryable<Entity>).Select(d => d);
                    else query = Source.Select(d => d);
                }
                SortNode currby;
                Sorter.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                if (!suc) return null;
                if (currby != null && currby.CurrThenBy != null)
                {
                    currby.CurrThenBy.UpdateQuery(ref query, out suc);
                    if (!suc) return null;
                }
                if (_skeys != null && _skeys.Length > 0)
                {
                    foreach (var item in _skeys)
                    {
                        item.Node.Append(ref query, Sorter.Ascending, out currby, out suc);
                        if (!suc)
                            return null;
                    }
                }
                Expression<Func<Entity, Boolean>> pred;
                Func<Entity, Boolean> pred0 = null;
                Func<Entity, Boolean> collpred = null;
                ParameterExpression exproot;
                if (_currFilter != null) exproot = _currFilter.Parameters[0];
                else exproot = curr_lambda_para != null ? curr_lambda_para : curr_lambda_para = Expression.Parameter(typeof(Entity), "d");
                
                List<string> strl = new List<string>();
                foreach (var item in _skeys ?? new SortToken[0])
                    strl.Add(item.Name);
                GenSeqPredicates(cntx, lastItem, strl.ToArray(), exproot, out pred, out pred0, out suc);
                if (!suc)
                    return null;
                if (_currFilter != null)
                {
                    if (pred != null)
                    {
                        pred = Expression.Lambda<Func<Entity, Boolean>>(Expression.AndAlso(pred.Body, _currFilter.Body), exproot);
                        collpred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        pred = _currFilter;
                        pred0 = _currFilter0;
                    }
                }
                if (pred != null)
                {
                    if (query is IQueryable<Entity>)
                        query = (query as IQueryable<Entity>).Where(pred);
                    else query = query.Where(collpred != null ? collpred : pred0);
                }
                return query;
            }
        }
        public partial class FromUserIDSort : SortNode
        {
            public FromUserIDSort() { }
            /// <summary>
            /// Only the flags passed in are set; the three-flag overload leaves IsBool at its
            /// default.
            /// </summary>
            public FromUserIDSort(Boolean nullable, Boolean wrapped, Boolean isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsItemNamed = isnamed; }
            public FromUserIDSort(Boolean nullable, Boolean wrapped, Boolean isbool, Boolean isnamed) { IsNullable = nullable; IsNullWrapped = wrapped; IsBool = isbool; IsItemNamed = isnamed; }
            /// <summary>
            /// A fresh, unconfigured node of the same kind, without this node's flags.
            /// </summary>
            public override SortNode CreateNode() { return new FromUserIDSort(); }
            public override String Name { get { return "FromUserID"; } }
            public override String Property { get { return "FromUserID"; } }
            /// <summary>
            /// The node never links onward, and assignments to Next are discarded.
            /// </summary>
            public override SortNode Next { get { return null; } set { } }
            /// <summary>
            /// Orders by FromUserID in this node's own direction, then applies any then-by that is
            /// pending on the returned node.
            /// </summary>
            public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out Boolean Suc)
            {
                SortNode nd;
                this.Append(ref Enum, out nd, out Suc);
                // The then-by runs only when the first append succeeded, and its success flag
                // replaces Suc.
                if (nd.CurrThenBy != null && Suc)
                {
                    nd.CurrThenBy.UpdateQuery(ref Enum, out Suc);
                }
            }
            /// <summary>
            /// Passing null for the direction makes the worker overload fall back to this node's
            /// Ascending property.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out Boolean Suc)
            {
                this.Append(ref Enum, null, out next, out Suc);
            }
            /// <summary>
            /// An explicit Asc overrides the node's Ascending; next always comes back as this node
            /// and Suc is always true.
            /// </summary>
            public override void Append<T>(ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {
                Suc = true;
                next = this;
                var asc = Asc.HasValue ? Asc.Value : Ascending;
                Expression<Func<T, String>> orderby;
                ParameterExpression p;
                // The provider's shared parameter is reused when one is set, so this key selector
                // uses the same parameter as the other lambdas built from it.
                if (Provider.p == null)
                    p = Expression.Parameter(typeof(T), "d");
                else p = Provider.p;
                // With an Accessor the property is read from that expression instead of from the
                // parameter directly. Expression.Lambda infers the delegate type from the body, so
                // the as-cast gives a non-null selector only when FromUserID is a String.
                if (Provider.Accessor == null)
                    orderby = Expression.Lambda(Expression.PropertyOrField(p, Property), p) as Expression<Func<T, String>>;
                else orderby = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, Property), p) as Expression<Func<T, String>>;
                // IOrderedQueryable is tested before IQueryable because an ordered query is also
                // an IQueryable; testing the other way round would make this key replace earlier
                // keys instead of following them.
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderby);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderby);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(orderby);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderby);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    // In-memory sequences take the compiled selector; an IOrderedEnumerable gets
                    // ThenBy so the earlier ordering stays primary.
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderby.Compile());
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderby.Compile());
                }
                else
                {
                    // An unordered in-memory sequence starts a new ordering with this key.
                    if (asc)
                        Enum = Enum.OrderBy(orderby.Compile());
                    else Enum = Enum.OrderByDescending(orderby.Compile());

                }
            }
            /// <summary>
            /// Variant for a property reached through another expression: cac is the object whose
            /// FromUserID is read, and p is the lambda parameter.
            /// </summary>
            public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, Boolean? Asc, out SortNode next, out Boolean Suc)
            {

                Suc = true;
                next = this;
                var asc = Asc.HasValue ? Asc.Value : Ascending;
                // Storing p on the provider means later calls to the other Append overload reuse
                // this parameter.
                Provider.p = p;
                // The selector is FromUserID read from cac, with p as the lambda's parameter, and
                // the same String cast applies.
                Expression<Func<T, String>> orderby = Expression.Lambda(Expression.PropertyOrField(cac, Property), p) as Expression<Func<T, String>>;
                if (Enum is IOrderedQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedQueryable<T>).ThenBy(orderby);
                    else Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(orderby);
                }
                else if (Enum is IQueryable<T>)
                {
                    if (asc)
                        Enum = (Enum as IQueryable<T>).OrderBy(orderby);
                    else Enum = (Enum as IQueryable<T>).OrderByDescending(orderby);
                }
                else if (Enum is IOrderedEnumerable<T>)
                {
                    if (asc)
                        Enum = (Enum as IOrderedEnumerable<T>).ThenBy(orderby.Compile());
                    else Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(orderby.Compile());
                }
                else
                {
                    if (asc)
                        Enum = Enum.OrderBy(orderby.Compile());
                    else Enum = Enum.OrderByDescending(orderby.Compile());

                }
            }
            /// <summary>
            /// Writes this node's part of the SQL ORDER BY text; the direction comes from Ascending
            /// alone.
            /// </summary>
            public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
            {
                String com;
                // A separator is added only when ORDER BY text is already present. For example, "X
                // ASC" becomes "X ASC, …FromUserID DESC".
                com = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
                // Without an appended path, the column is qualified by the schema from
                // mapSchema("dbo") and the UserAssociations table, each name wrapped in
                // rspecs._elq and rspecs._erq.
                if (!sqlexpr.PathAppended)
                {
                    sqlexpr.OrderExpr.Append(com + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "FromUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
                else
                {
                    // With a path already appended, the column is prefixed by sqlexpr.CurrentPath
                    // instead of the table name.
                    sqlexpr.OrderExpr.Append(com + sqlexpr.CurrentPath + rspecs._elq + "FromUserID" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
                }
            }
        }
    }
}
