/*
 * Builds ordered and filtered User sequences for paging, sorted by one of several password-related
 * columns, with one nested QueryProvider subclass per column. Each GenQuery orders Source by its
 * column, lets the Sorter's current then-by node extend that ordering, appends orderings for key
 * tokens the sorter's forward path does not already cover, and finally adds a where-clause from
 * GenSeqPredicates and any current filter. When Source is an IQueryable, the work stays as
 * expression trees for the query provider; otherwise compiled delegates run through LINQ to
 * Objects. If any step reports failure through its out flag, GenQuery returns null with suc false.
 * The constructors only store the key names, and CreateCopy carries over the key array and p.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class UserRepoBase : IJointSet
    {
        /// <summary>
        /// This class is used for the sorting by 'Password'.
        /// </summary>
        public partial class QueryFromPassword : QueryProvider
        {
            /// <summary>
            /// Generator for 'User'.
            /// </summary>
            public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
            {
                // suc starts true so that a run with no then-by node, no keys and no filter still
                // reports success; later steps change it only through their own out arguments.
                suc = true;
                IEnumerable<User> v;
                // Sorter.Ascending alone chooses OrderBy or OrderByDescending for the primary
                // column, and the key orderings appended below use the same flag.
                if (Sorter.Ascending)
                {
                    // The cast selects Queryable.OrderBy, which keeps the key selector as an
                    // expression tree the provider can translate; the else branch uses
                    // Enumerable.OrderBy and sorts in memory when enumerated. Both are deferred,
                    // so nothing is read from Source here.
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderBy(d => d.Password);
                    else
                        v = Source.OrderBy(d => d.Password);
                }
                else
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderByDescending(d => d.Password);
                    else
                        v = Source.OrderByDescending(d => d.Password);
                }

                // UpdateQuery gets v by reference and may replace it with a further ordered
                // sequence, so it must run after the primary ordering for its key to act as a
                // secondary one.
                if (Sorter.CurrThenBy != null)
                {
                    // Append the thenBy token to the query.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref v, out suc);
                    // On failure null is returned and suc stays false, so callers must test suc
                    // before using the result.
                    if (!suc) return null;
                }

                // A null or empty key array skips the whole key-ordering stage, leaving only the
                // primary ordering and whatever the then-by node added.
                if (_keys != null && _keys.Length > 0)
                {
                    // Tokens are chosen by exact, case-sensitive name match against the key array;
                    // the Where is lazy and is evaluated as the foreach below enumerates it.
                    IEnumerable<SortToken> sortTokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)); 
                    SortToken[] forwardPath = Sorter.ForwardPath;

                    foreach (SortToken thenByKey in sortTokens)
                    {
                        // A token that is an entity access, or whose PrevBy is one, is never
                        // appended here.
                        if (thenByKey.IsEntityAccess || (thenByKey.PrevBy != null && thenByKey.PrevBy.IsEntityAccess))
                        {
                            continue;
                        }

                        // Find the token in forward path.
                        bool found = false;
                        // Linear search by name: with then-by tokens A, B and C, keys {B, C} and B
                        // in the forward path, A is not selected, B is skipped here, and only C
                        // reaches Append.
                        foreach (SortToken forward in forwardPath)
                        {
                            if (forward.Name == thenByKey.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            // The token is part of the forward path i.e. this portion of the sort path is sorted anyway.
                            continue;
                        }
                        else
                        {
                            // The key is part of the result data. Therefore the result must be sorted by this token, too.
                            thenByKey.CurrDir = Sorter.CurrDir;
                            SortNode sortNode;
                            // Append extends v with this token's ordering in the sorter's
                            // direction. The direction was just copied onto the token, which is
                            // the same object Sorter holds, so that change outlives this call. The
                            // node Append creates is returned in sortNode but not used further.
                            thenByKey.Node.Append(ref v, Sorter.Ascending, out sortNode, out suc);
                            // A failure partway through the loop abandons the whole query,
                            // including the orderings already appended to v.
                            if (!suc) return null;
                        }
                    }
                }


                // Generate filter for sequencing the list.
                Expression<Func<User, bool>> seq = null;
                // pred0 receives the delegate form of the sequencing condition, used when v is not
                // an IQueryable.
                Func<User, bool> pred0 = null;
                // pred is set only when a sequencing condition and a current filter must be
                // combined in delegate form.
                Func<User, bool> pred = null;


                ParameterExpression param;
                // Reusing the current filter's own parameter is required, because the AndAlso
                // below places both bodies in one lambda. A body that referred to a different
                // ParameterExpression would leave an unbound variable when the lambda is compiled
                // or translated.
                if (_currFilter != null)
                    param = _currFilter.Parameters[0];
                else
                {
                    // Without a current filter, a parameter is created once and cached, so later
                    // calls on this instance give GenSeqPredicates the same parameter object.
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(User), "d");
                    param = curr_lambda_para;
                }
                // lastItem and the key names go to GenSeqPredicates, which returns the sequencing
                // condition both as an expression over param and as a delegate. When seq comes
                // back null, no sequencing condition is added.
                GenSeqPredicates(cntx, lastItem, _keys, param, out seq, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    // When both conditions exist, they are merged with a short-circuit AND over
                    // the shared parameter, and a matching delegate is built so the in-memory path
                    // applies the same test.
                    if (seq != null)
                    {
                        seq = Expression.Lambda<Func<User, bool>>(
                            Expression.AndAlso(seq.Body, _currFilter.Body),
                            param);
                        // _currFilter0 is read through this each time the delegate runs, so it
                        // sees the field's value at enumeration time rather than at this line.
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // When only the current filter exists, it is used unchanged, and its
                        // delegate form takes the pred0 slot so the selection below finds it.
                        seq = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                // When neither condition exists, v is returned with its ordering only.
                if (seq != null)
                {
                    // v is tested again rather than reusing the Source test, because the then-by
                    // and key steps received v by reference and could have replaced it. The
                    // expression path uses seq; the other uses pred when it was built and pred0
                    // otherwise.
                    if (v is IQueryable<User>)
                        v = ((IQueryable<User>)v).Where(seq);
                    else
                        v = v.Where(pred != null ? pred : pred0);
                }
                // The result is still a deferred query. Filtering follows ordering in the chain,
                // and Where keeps the order of the sequence it filters.
                return v;
            }
        }

		// --- QueryFromPassword ---

        /// <summary>
        /// This class is used for the sorting by 'PasswordFormat'.
        /// </summary>
        public class QueryFromPasswordFormat : QueryProvider
        {
            /// <summary>
            /// Constructor for QueryFromPasswordFormat.
            /// </summary>
            public QueryFromPasswordFormat(string[] keys)
            {
                // The keys are stored as given, with no copy and no null check; a null array only
                // disables the key-ordering stage of GenQuery.
                _keys = keys;
            }
            /// <summary>
            /// Creates a copy of this query generator.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                // The copy shares the same key array object, so a later change to one of its
                // elements affects both generators. The initializer's _keys assignment repeats
                // what the constructor already did, and p is carried over by assignment.
                return new QueryFromPasswordFormat(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Generator for 'User'.
            /// </summary>
            public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<User> v;
                // Same flow as the other generators, with PasswordFormat as the primary sort
                // column.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderBy(d => d.PasswordFormat);
                    else
                        v = Source.OrderBy(d => d.PasswordFormat);
                }
                else
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderByDescending(d => d.PasswordFormat);
                    else
                        v = Source.OrderByDescending(d => d.PasswordFormat);
                }

                // The then-by node, when present, runs before the key tokens, so its ordering
                // ranks above any ordering they append.
                if (Sorter.CurrThenBy != null)
                {
                    // Append the thenBy token to the query.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref v, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> sortTokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)); 
                    SortToken[] forwardPath = Sorter.ForwardPath;

                    foreach (SortToken thenByKey in sortTokens)
                    {
                        // Entity-access tokens, and tokens directly after one, are left out of the
                        // appended orderings.
                        if (thenByKey.IsEntityAccess || (thenByKey.PrevBy != null && thenByKey.PrevBy.IsEntityAccess))
                        {
                            continue;
                        }

                        // Find the token in forward path.
                        bool found = false;
                        foreach (SortToken forward in forwardPath)
                        {
                            if (forward.Name == thenByKey.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        // A name found in the forward path needs no ordering here, because that
                        // part of the sort path is already ordered.
                        if (found)
                        {
                            // The token is part of the forward path i.e. this portion of the sort path is sorted anyway.
                            continue;
                        }
                        else
                        {
                            // The key is part of the result data. Therefore the result must be sorted by this token, too.
                            thenByKey.CurrDir = Sorter.CurrDir;
                            SortNode sortNode;
                            // Direction comes from Sorter.Ascending even though CurrDir was also
                            // copied onto the token just before.
                            thenByKey.Node.Append(ref v, Sorter.Ascending, out sortNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }


                // Generate filter for sequencing the list.
                Expression<Func<User, bool>> seq = null;
                Func<User, bool> pred0 = null;
                Func<User, bool> pred = null;


                ParameterExpression param;
                // The expression parameter must be the one the current filter's body refers to, or
                // the combined lambda below would be invalid.
                if (_currFilter != null)
                    param = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(User), "d");
                    param = curr_lambda_para;
                }
                // If GenSeqPredicates reports failure, the ordered query built so far is dropped
                // and null is returned.
                GenSeqPredicates(cntx, lastItem, _keys, param, out seq, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seq != null)
                    {
                        // AndAlso short-circuits, so the current filter is evaluated only for rows
                        // that pass the sequencing condition.
                        seq = Expression.Lambda<Func<User, bool>>(
                            Expression.AndAlso(seq.Body, _currFilter.Body),
                            param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        seq = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                // If both seq and the current filter are null, no Where is added at all.
                if (seq != null)
                {
                    if (v is IQueryable<User>)
                        v = ((IQueryable<User>)v).Where(seq);
                    else
                        v = v.Where(pred != null ? pred : pred0);
                }
                return v;
            }
        }

		// --- QueryFromPasswordFormat ---

        /// <summary>
        /// This class is used for the sorting by 'PasswordQuestion'.
        /// </summary>
        public class QueryFromPasswordQuestion : QueryProvider
        {
            /// <summary>
            /// Constructor for QueryFromPasswordQuestion.
            /// </summary>
            public QueryFromPasswordQuestion(string[] keys)
            {
                // Keys name the sort tokens that GenQuery may append as extra orderings; a null or
                // empty array leaves that stage out.
                _keys = keys;
            }
            /// <summary>
            /// Creates a copy of this query generator.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                // Copying shares the key array rather than cloning it.
                return new QueryFromPasswordQuestion(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Generator for 'User'.
            /// </summary>
            public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<User> v;
                // PasswordQuestion is the primary sort column; choosing Queryable or Enumerable
                // ordering by the runtime type of Source decides whether the sort is translated or
                // done in memory.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderBy(d => d.PasswordQuestion);
                    else
                        v = Source.OrderBy(d => d.PasswordQuestion);
                }
                else
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderByDescending(d => d.PasswordQuestion);
                    else
                        v = Source.OrderByDescending(d => d.PasswordQuestion);
                }

                if (Sorter.CurrThenBy != null)
                {
                    // Append the thenBy token to the query.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref v, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    // ThenBys is filtered lazily, so the sorter's tokens are read while the loop
                    // runs, not at this line.
                    IEnumerable<SortToken> sortTokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)); 
                    SortToken[] forwardPath = Sorter.ForwardPath;

                    foreach (SortToken thenByKey in sortTokens)
                    {
                        if (thenByKey.IsEntityAccess || (thenByKey.PrevBy != null && thenByKey.PrevBy.IsEntityAccess))
                        {
                            continue;
                        }

                        // Find the token in forward path.
                        bool found = false;
                        foreach (SortToken forward in forwardPath)
                        {
                            if (forward.Name == thenByKey.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            // The token is part of the forward path i.e. this portion of the sort path is sorted anyway.
                            continue;
                        }
                        else
                        {
                            // The key is part of the result data. Therefore the result must be sorted by this token, too.
                            thenByKey.CurrDir = Sorter.CurrDir;
                            SortNode sortNode;
                            // This token's ordering is added after the primary and then-by
                            // orderings, so it only breaks ties left by them.
                            thenByKey.Node.Append(ref v, Sorter.Ascending, out sortNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }


                // Generate filter for sequencing the list.
                Expression<Func<User, bool>> seq = null;
                Func<User, bool> pred0 = null;
                Func<User, bool> pred = null;


                ParameterExpression param;
                // With a current filter, its first parameter is taken; otherwise the cached
                // parameter is used or created.
                if (_currFilter != null)
                    param = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(User), "d");
                    param = curr_lambda_para;
                }
                GenSeqPredicates(cntx, lastItem, _keys, param, out seq, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seq != null)
                    {
                        seq = Expression.Lambda<Func<User, bool>>(
                            Expression.AndAlso(seq.Body, _currFilter.Body),
                            param);
                        // The delegate mirrors the merged expression so both paths filter alike.
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        seq = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (seq != null)
                {
                    // The query provider receives seq as an expression; LINQ to Objects receives a
                    // delegate.
                    if (v is IQueryable<User>)
                        v = ((IQueryable<User>)v).Where(seq);
                    else
                        v = v.Where(pred != null ? pred : pred0);
                }
                return v;
            }
        }

		// --- QueryFromPasswordQuestion ---

        /// <summary>
        /// This class is used for the sorting by 'PasswordAnswer'.
        /// </summary>
        public class QueryFromPasswordAnswer : QueryProvider
        {
            /// <summary>
            /// Constructor for QueryFromPasswordAnswer.
            /// </summary>
            public QueryFromPasswordAnswer(string[] keys)
            {
                // The key array reference is kept as is.
                _keys = keys;
            }
            /// <summary>
            /// Creates a copy of this query generator.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                // The new generator starts with the same keys and p and holds no other state from
                // this one.
                return new QueryFromPasswordAnswer(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Generator for 'User'.
            /// </summary>
            public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<User> v;
                // PasswordAnswer is the primary sort column here.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderBy(d => d.PasswordAnswer);
                    else
                        v = Source.OrderBy(d => d.PasswordAnswer);
                }
                else
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderByDescending(d => d.PasswordAnswer);
                    else
                        v = Source.OrderByDescending(d => d.PasswordAnswer);
                }

                if (Sorter.CurrThenBy != null)
                {
                    // Append the thenBy token to the query.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref v, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> sortTokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)); 
                    SortToken[] forwardPath = Sorter.ForwardPath;

                    foreach (SortToken thenByKey in sortTokens)
                    {
                        // A token qualifies for appending only if neither it nor its PrevBy is an
                        // entity access.
                        if (thenByKey.IsEntityAccess || (thenByKey.PrevBy != null && thenByKey.PrevBy.IsEntityAccess))
                        {
                            continue;
                        }

                        // Find the token in forward path.
                        bool found = false;
                        foreach (SortToken forward in forwardPath)
                        {
                            if (forward.Name == thenByKey.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        // Tokens already on the forward path are passed over; the others are
                        // appended in turn.
                        if (found)
                        {
                            // The token is part of the forward path i.e. this portion of the sort path is sorted anyway.
                            continue;
                        }
                        else
                        {
                            // The key is part of the result data. Therefore the result must be sorted by this token, too.
                            thenByKey.CurrDir = Sorter.CurrDir;
                            SortNode sortNode;
                            thenByKey.Node.Append(ref v, Sorter.Ascending, out sortNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }


                // Generate filter for sequencing the list.
                Expression<Func<User, bool>> seq = null;
                Func<User, bool> pred0 = null;
                Func<User, bool> pred = null;


                ParameterExpression param;
                if (_currFilter != null)
                    param = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(User), "d");
                    param = curr_lambda_para;
                }
                // Sequencing predicates are built from lastItem and the keys on the chosen
                // parameter.
                GenSeqPredicates(cntx, lastItem, _keys, param, out seq, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seq != null)
                    {
                        seq = Expression.Lambda<Func<User, bool>>(
                            Expression.AndAlso(seq.Body, _currFilter.Body),
                            param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        // Without a sequencing condition, the current filter and its delegate are
                        // used alone.
                        seq = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                if (seq != null)
                {
                    if (v is IQueryable<User>)
                        v = ((IQueryable<User>)v).Where(seq);
                    else
                        v = v.Where(pred != null ? pred : pred0);
                }
                return v;
            }
        }

		// --- QueryFromPasswordAnswer ---

        /// <summary>
        /// This class is used for the sorting by 'PasswordSalt'.
        /// </summary>
        public class QueryFromPasswordSalt : QueryProvider
        {
            /// <summary>
            /// Constructor for QueryFromPasswordSalt.
            /// </summary>
            public QueryFromPasswordSalt(string[] keys)
            {
                // Keys are stored for the key-ordering stage only.
                _keys = keys;
            }
            /// <summary>
            /// Creates a copy of this query generator.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                // p and the key array are shared with the copy.
                return new QueryFromPasswordSalt(_keys) { p = p, _keys = _keys };
            }

            /// <summary>
            /// Generator for 'User'.
            /// </summary>
            public override IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out bool suc)
            {
                suc = true;
                IEnumerable<User> v;
                // PasswordSalt is the primary sort column; descending order reverses it but leaves
                // the rest of the pipeline unchanged.
                if (Sorter.Ascending)
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderBy(d => d.PasswordSalt);
                    else
                        v = Source.OrderBy(d => d.PasswordSalt);
                }
                else
                {
                    if (Source is IQueryable<User>)
                        v = ((IQueryable<User>)Source).OrderByDescending(d => d.PasswordSalt);
                    else
                        v = Source.OrderByDescending(d => d.PasswordSalt);
                }

                if (Sorter.CurrThenBy != null)
                {
                    // Append the thenBy token to the query.
                    Sorter.CurrThenBy.Node.UpdateQuery(ref v, out suc);
                    if (!suc) return null;
                }

                if (_keys != null && _keys.Length > 0)
                {
                    IEnumerable<SortToken> sortTokens = Sorter.ThenBys.Where(d => _keys.Contains(d.Name)); 
                    SortToken[] forwardPath = Sorter.ForwardPath;

                    foreach (SortToken thenByKey in sortTokens)
                    {
                        // Skipped tokens leave v unchanged and do not affect suc.
                        if (thenByKey.IsEntityAccess || (thenByKey.PrevBy != null && thenByKey.PrevBy.IsEntityAccess))
                        {
                            continue;
                        }

                        // Find the token in forward path.
                        bool found = false;
                        foreach (SortToken forward in forwardPath)
                        {
                            if (forward.Name == thenByKey.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            // The token is part of the forward path i.e. this portion of the sort path is sorted anyway.
                            continue;
                        }
                        else
                        {
                            // The key is part of the result data. Therefore the result must be sorted by this token, too.
                            thenByKey.CurrDir = Sorter.CurrDir;
                            SortNode sortNode;
                            // On success v now carries this extra ordering; on failure null is
                            // returned.
                            thenByKey.Node.Append(ref v, Sorter.Ascending, out sortNode, out suc);
                            if (!suc) return null;
                        }
                    }
                }


                // Generate filter for sequencing the list.
                Expression<Func<User, bool>> seq = null;
                Func<User, bool> pred0 = null;
                Func<User, bool> pred = null;


                ParameterExpression param;
                if (_currFilter != null)
                    param = _currFilter.Parameters[0];
                else
                {
                    if (curr_lambda_para == null)
                        curr_lambda_para = Expression.Parameter(typeof(User), "d");
                    param = curr_lambda_para;
                }
                // The sequencing filter is produced in expression and delegate form together, so
                // either path can apply it.
                GenSeqPredicates(cntx, lastItem, _keys, param, out seq, out pred0, out suc);
                if (!suc) return null;

                if (_currFilter != null)
                {
                    if (seq != null)
                    {
                        seq = Expression.Lambda<Func<User, bool>>(
                            Expression.AndAlso(seq.Body, _currFilter.Body),
                            param);
                        pred = d => pred0(d) && _currFilter0(d);
                    }
                    else
                    {
                        seq = _currFilter;
                        pred0 = _currFilter0;
                    }
                }

                // Where is applied only when some condition was produced.
                if (seq != null)
                {
                    if (v is IQueryable<User>)
                        v = ((IQueryable<User>)v).Where(seq);
                    else
                        v = v.Where(pred != null ? pred : pred0);
                }
                // Returns the ordered and possibly filtered query, still unexecuted.
                return v;
            }
        }

		// --- QueryFromPasswordSalt ---

        /// <summary>
        /// This class is used for the sorting by 'FirstName'.
        /// </summary>
        public partial class QueryFromFirstName : QueryProvider
        {
            /// <summary>
            /// Constructor for QueryFromFirstName.
            /// </summary>
            public QueryFromFirstName(string[] keys)
            {
                // Stores the key names as given, with no copy or check.
                _keys = keys;
            }
            /// <summary>
            /// Creates a copy of this query generator.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                // The copy refers to the same key array and takes p by assignment.
                return new QueryFromFirstName(_keys) { p = p, _keys = _keys };
            }
        }

		// --- QueryFromFirstName ---
	}
}
