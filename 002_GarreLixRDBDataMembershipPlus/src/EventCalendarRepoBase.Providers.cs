/*
 * Holds the query machinery shared by the EventCalendar sort providers: the set type IDs, a
 * current-table provider that hands property lookups to its chosen then-by, and the QueryProvider
 * base that compiles filters and page predicates. InitQuery compiles a parsed filter into an
 * expression and a delegate, caches them in the static Predicates map, and aligns curr_lambda_para
 * with the filter's parameter. GenSeqPredicates turns a given last item into filter text, parses
 * it with a new parser, compiles it, and keeps one cached entry in SeqFilters. GetEntityProperty
 * and GetItem follow a dotted Path through reference properties, loading missing parents from the
 * repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class EventCalendarRepoBase
    {
        /// <summary>
        /// Base for providers whose set and parent set are both event calendar entries.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "EventCalendarSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "EventCalendarSetDS"; }  // is the same as the model type
            }
        }
        /// <summary>
        /// Provider for the current-table option, which GetSortOptions adds only when BackTracking
        /// is set. It has no filter parser and passes property lookups on to its current then-by.
        /// </summary>
        public class  CurrentTableQueryProvider: QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "EventCalendarSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "EventCalendarSetDS"; }  // is the same as the model type
            }
            public override IExpressionNode CreateParser()
            {
                return null;  // don't allow filter syntax!!
            }

            SortToken[] _keys = null;
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }
            /// <summary>
            /// The copy shares p and the key token array.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(_keys) { p = p };
            }
            /// <summary>
            /// A lookup by name on this provider gives empty text, marked as an expression, and
            /// counts one step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps = steps + 1;
                return "";
            }
            /// <summary>
            /// Counts a step and hands the lookup to the provider of Node.CurrThenBy, with that
            /// then-by as the node. Node.CurrThenBy must be set.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// Same as the overload above, with Prefix passed through unchanged.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
            
        }
        /// <summary>
        /// Shared query state for the EventCalendar sort providers. Each subclass turns its sort
        /// chain into ordering, key tie-breaks and filters over Source.
        /// </summary>
        public abstract class QueryProvider : QueryProviderBase
        {
            public QueryProvider()
                :base()
            {
            }


            /// <summary>
            /// Implementations return the ordered and filtered query, or null with suc false when a
            /// step fails. When lastItem is not null, it is passed to GenSeqPredicates.
            /// </summary>
            public abstract IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc);

            /// <summary>
            /// Column providers fill _keys with names. Reference providers fill _skeys with tokens.
            /// </summary>
            protected string[] _keys = null;
            protected SortToken[] _skeys = null;
            /// <summary>
            /// GenQuery builds its page predicate on this parameter. InitQuery replaces it with the
            /// filter's own parameter.
            /// </summary>
            protected ParameterExpression curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d");

            /// <summary>
            /// _currFilter is the expression form, for queryable sources, and _currFilter0 is its
            /// compiled delegate, for in-memory ones. Both are null when there is no filter.
            /// </summary>
            protected Expression<Func<EventCalendar, bool>> _currFilter = null;
            protected Func<EventCalendar, bool> _currFilter0 = null;
            /// <summary>
            /// Code text of the current filter as written by Output. It is cached together with the
            /// predicate and shown to callers as CurrentExpr.
            /// </summary>
            public string FilterExprCode = "";

            private IEnumerable<EventCalendar> sa;
            /// <summary>
            /// The sequence that GenQuery orders and filters. GenQuery reads it on each call, so it
            /// must be set before the query is generated.
            /// </summary>
            public IEnumerable<EventCalendar> Source
            {
                get { return sa; }
                set { sa = value; }
            }
            public override IExpressionNode CreateParser()
            {
                // Each call returns a new, empty filter root, so separate parses never share
                // state.
                return new EventCalendarFilter();
            }
            /// <summary>
            /// Builds the predicate for items that follow lastItem. GetSeqFilterExpression gives
            /// the filter text, which is parsed with a new parser and compiled into pred and pred0.
            /// Returns the parser root that was used, or null when lastItem is null or a step
            /// fails. On failure suc is false.
            /// </summary>
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, EventCalendar lastItem, string[] Keys, ParameterExpression d, out Expression<Func<EventCalendar, bool>> pred, out Func<EventCalendar, bool> pred0, out bool suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode seqexpr = null;
                if (lastItem != null)
                {
                    string ident = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);
                    if(!suc)
                        return null;
                    // The cache key joins the item's ID with the filter text. For example, ID
                    // "abc" and text "X" give "abc_(X)".
                    string idx = String.Format("{0}_({1})", lastItem.ID, ident);
                    ArrayList data;
                    // The lock makes lookup, parse and store one step on the shared static cache.
                    lock (SeqFilters)
                    if (!SeqFilters.TryGetValue(idx, out data) || (data[2] as ParameterExpression) != d)
                    {
                        IExpressionNode seqparser = CreateParser();  //must have its own parser
                        IExpressionNode parsed = ParseBlock(seqparser, ident);
                        // The text must parse as one whole expression whose root is seqparser
                        // itself. Any other result fails with suc false.
                        if (parsed != null && parsed == seqparser)
                        {
                            // lastItem enters the expression as a constant, which the
                            // lastItem-based parts of the text read from.
                            ConstantExpression ce = Expression.Constant(lastItem);
                            string expr;
                            pred = Expression.Lambda<Func<EventCalendar, bool>>(parsed.Output(d, ce, false, out expr), d);
                            pred0 = pred.Compile();
                            if (data == null)
                            {
                                data = new ArrayList();
                                data.Add(pred);
                                data.Add(pred0);
                                data.Add(d);
                                data.Add(seqparser);
                                // Storing a new key clears the map first, so at most one entry is
                                // held at a time.
                                SeqFilters.Clear();
                                SeqFilters.Add(idx, data);
                            }
                            else
                            {
                                // An entry built on another parameter is updated in place under
                                // the same key.
                                data[0] = pred;
                                data[1] = pred0;
                                data[2] = d;
                                data[3] = seqparser;
                            }
                            seqexpr = seqparser;
                        }
                        else
                            suc = false;
                    }
                    else
                    {
                        // On a cache hit, the stored expression, delegate and parser root are
                        // returned unchanged.
                        pred = data[0] as Expression<Func<EventCalendar, bool>>;
                        pred0 = data[1] as Func<EventCalendar, bool>;
                        seqexpr = data[3] as IExpressionNode;
                    }
                    return seqexpr;
                }
                else
                    return null;
            }

            /// <summary>
            /// Gives the expression text for one EventCalendar property, as read from the
            /// "lastItem." variable, for building the sequence filter. Dates are given as
            /// invariant literals; a null value is given as the literal "null".
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                // expr set to false marks the text as a literal, such as a date or null, rather
                // than a member path that reads lastItem. term is set for every known column.
                expr = true;
                suc = true;
                // With last set to false, the whole Path is followed from item.
                EventCalendar comName = GetItem(item, false);
                switch (Name)
                {
                    case "ID": term = true; return "lastItem." + Path + "ID";
                    case "CreateDate":
                        expr = false; term = true;
                        // Dates are written as literals instead of member paths. The invariant
                        // culture keeps the literal the same under any thread culture.
                        return comName.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "EventDuration": term = true; return "lastItem." + Path + "EventDuration";
                    case "StartDate":
                        expr = false; term = true;
                        return comName.StartDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "Title":
                        term = true;
                        // When the column is null, the literal null is returned instead of a
                        // member path.
                        if (comName.Title == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "Title";
                    case "Description":
                        term = true;
                        if (comName.Description == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "Description";
                    case "EventStatus":
                        term = true;
                        if (comName.EventStatus == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "EventStatus";
                    case "SubTitle":
                        term = true;
                        if (comName.SubTitle == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "SubTitle";
                    case "ApplicationID":
                        term = true;
                        if (comName.ApplicationID == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "ApplicationID";
                    case "CreatedUserID":
                        term = true;
                        if (comName.CreatedUserID == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "CreatedUserID";
                    case "EventTypeID":
                        term = true;
                        // EventTypeID is nullable, so HasValue is tested instead of comparing with
                        // null.
                        if (!comName.EventTypeID.HasValue)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "EventTypeID";
                    case "GroupID":
                        term = true;
                        if (comName.GroupID == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "GroupID";
                    case "UserID":
                        term = true;
                        if (comName.UserID == null)
                        {
                            expr = false; return "null";
                        }
                        return "lastItem." + Path + "UserID";
                }
                // An unknown name sets suc to false and returns empty text.
                suc = false;
                return "";  // column or property not found
            }
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                // Calls the Prefix overload with Prefix set to true, so the outermost lookup adds
                // "lastItem.".
                return GetEntityProperty(cntx, item, Node, true, ref steps, ref term, out expr, out suc);
            }
            /// <summary>
            /// Prefix controls whether "lastItem." is added; nested reference levels call with
            /// Prefix false so that only the outermost level adds it.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                expr = true;
                suc = true;
                // When the previous node is an entity access, GetItem reads only the last Path
                // segment from item. Otherwise it walks the whole Path.
                EventCalendar comName = GetItem(item, Node.PrevBy == null ? false : Node.PrevBy.IsEntityAccess);
                switch (Node.Name)
                {
                    case "ID": term = true; return Prefix ? "lastItem." + Path + "ID" : Path + "ID";
                    case "CreateDate":
                        expr = false; term = true;
                        return comName.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "EventDuration": term = true; return Prefix ? "lastItem." + Path + "EventDuration" : Path + "EventDuration";
                    case "StartDate":
                        expr = false; term = true;
                        return comName.StartDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + " Utc";
                    case "Title":
                        term = true;
                        if (comName.Title == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "Title" : Path + "Title";
                    case "Description":
                        term = true;
                        if (comName.Description == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "Description" : Path + "Description";
                    case "EventStatus":
                        term = true;
                        if (comName.EventStatus == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "EventStatus" : Path + "EventStatus";
                    case "SubTitle":
                        term = true;
                        if (comName.SubTitle == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "SubTitle" : Path + "SubTitle";
                    case "ApplicationID":
                        term = true;
                        if (comName.ApplicationID == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "ApplicationID" : Path + "ApplicationID";
                    case "CreatedUserID":
                        term = true;
                        if (comName.CreatedUserID == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "CreatedUserID" : Path + "CreatedUserID";
                    case "EventTypeID":
                        term = true;
                        if (!comName.EventTypeID.HasValue)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "EventTypeID" : Path + "EventTypeID";
                    case "GroupID":
                        term = true;
                        if (comName.GroupID == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "GroupID" : Path + "GroupID";
                    case "UserID":
                        term = true;
                        if (comName.UserID == null)
                        {
                            expr = false; return "null";
                        }
                        return Prefix ? "lastItem." + Path + "UserID" : Path + "UserID";
                    // The then-by's provider gets Path extended by the reference name and a dot,
                    // then describes its column on that parent. For example, with Path "" and a
                    // then-by provider that writes its Path plus the column C, the inner text is
                    // "Application_Ref.C". It becomes "lastItem.Application_Ref.C" when Prefix is
                    // set and that text is an expression.
                    case "Application_Ref":
                        {
                            // Without a chosen then-by there is no column to describe, so the
                            // lookup fails with null.
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            // steps counts each reference level that is crossed.
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            // The new Path stays set on the then-by's provider after this call
                            // returns.
                            Node.CurrThenBy.Provider.Path = Path + "Application_Ref.";
                            EventCalendar comParent = comName;
                            // A missing parent is loaded through a new repository from the call
                            // context and stored on the entity, so later lookups reuse it. Without
                            // a context, the reference is left as it is.
                            if (cntx != null && comParent.Application_Ref == null)
                            {
                                EventCalendarRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                                comParent.Application_Ref = repo.LoadUpperApplication_Ref(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                // The inner call always uses Prefix false, so only this level adds
                                // "lastItem.", and only when the inner text is an expression
                                // rather than a literal.
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same steps as Application_Ref, for the event type reference.
                    case "EventTypeRef":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "EventTypeRef.";
                            EventCalendar comParent = comName;
                            if (cntx != null && comParent.EventTypeRef == null)
                            {
                                EventCalendarRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                                comParent.EventTypeRef = repo.LoadUpperEventTypeRef(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same steps as Application_Ref, for the user group reference.
                    case "UserGroupRef":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "UserGroupRef.";
                            EventCalendar comParent = comName;
                            if (cntx != null && comParent.UserGroupRef == null)
                            {
                                EventCalendarRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                                comParent.UserGroupRef = repo.LoadUpperUserGroupRef(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same steps as Application_Ref, for the User_UserID reference.
                    case "User_UserID":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "User_UserID.";
                            EventCalendar comParent = comName;
                            if (cntx != null && comParent.User_UserID == null)
                            {
                                EventCalendarRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                                comParent.User_UserID = repo.LoadUpperUser_UserID(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (!suc)
                                return null;
                            return tmp;
                        }
                    // Same steps as Application_Ref, for the User_CreatedUserID reference.
                    case "User_CreatedUserID":
                        {
                            if (Node.CurrThenBy == null)
                            {
                                suc = false;
                                return null;
                            }
                            steps = steps + 1;
                            string tmp, rv;
                            string vPathPrev = Node.CurrThenBy.Provider.Path;
                            Node.CurrThenBy.Provider.Path = Path + "User_CreatedUserID.";
                            EventCalendar comParent = comName;
                            if (cntx != null && comParent.User_CreatedUserID == null)
                            {
                                EventCalendarRepoBase repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateEventCalendarRepo();
                                comParent.User_CreatedUserID = repo.LoadUpperUser_CreatedUserID(cntx, comParent);
                            }
                            if (Prefix)
                            {
                                rv = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                                if (expr)
                                    tmp = "lastItem." + rv;
                                else
                                    tmp = rv;
                            }
                            else
                                tmp = Node.CurrThenBy.Provider.GetEntityProperty(cntx, comName, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                            if (!suc)
                                return null;
                            return tmp;
                        }
                }
                // A node name not handled above fails with empty text.
                suc = false;
                return "";
            }
            /// <summary>
            /// Follows the dotted Path from item to the object this provider describes. An empty
            /// Path means item is that object. The result is null when the object at the end is not
            /// a EventCalendar.
            /// </summary>
            protected EventCalendar GetItem(Object item, bool last)
            {
                if (Path.Trim() == "")
                    return item as EventCalendar;
                else
                {
                    // Path ends with a dot, so trimming it leaves the segment names. For example,
                    // "Application_Ref." gives the single key Application_Ref.
                    string[] keys = Path.TrimEnd('.').Split('.');
                    Object lval = item;
                    // With last set, only the final segment is read, directly from item. For
                    // example, Path "A.B." reads item.B.
                    if (last)
                    {
                        PropertyInfo pinfo = lval.GetType().GetProperty(keys[keys.Length - 1]);
                        lval = pinfo.GetValue(lval, null);
                    }
                    else
                    {
                        for (int i = 0; i < keys.Length; i++)
                        {
                            PropertyInfo pinfo = lval.GetType().GetProperty(keys[i]);
                            lval = pinfo.GetValue(lval, null);
                        }
                    }
                    return lval as EventCalendar;
                }

            }

            /// <summary>
            /// Reuses the cached compile for pexpr when one exists.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr)
            {
                InitQuery(pexpr, false);
            }

            /// <summary>
            /// Key under which a null filter is cached, because Dictionary keys cannot be null.
            /// </summary>
            static IExpressionNode _nullExprKey = new EventCalendarFilter();

            /// <summary>
            /// These caches are static and are shared by every provider instance of this entity
            /// type.
            /// </summary>
            protected  static Dictionary<IExpressionNode, ArrayList> Predicates = new Dictionary<IExpressionNode, ArrayList>();
            protected static Dictionary<string, ArrayList> SeqFilters = new Dictionary<string, ArrayList>();
           
            /// <summary>
            /// Compiles pexpr into _currFilter and its delegate. The result is cached by filter
            /// node, and refresh forces a rebuild.
            /// </summary>
            public void InitQuery(IExpressionNode pexpr, bool refresh)
            {
                ArrayList data;
                // Entries are looked up by the filter node object. GetRepoQuery and NextFilters
                // parse into a new EventCalendarFilter on each call.
                IExpressionNode pkey = (pexpr != null ? pexpr : _nullExprKey);
                // The lock guards the shared static map across all provider instances.
                lock (Predicates)
                if (refresh || !Predicates.TryGetValue(pkey, out data))
                {
                    data = new ArrayList();
                    Expression<Func<EventCalendar, bool>> filter = null;
                    if (pexpr != null)
                    {
                        // A new parameter is created for each compile. Its identity is later
                        // copied into curr_lambda_para.
                        ParameterExpression d = Expression.Parameter(typeof(EventCalendar), "d");
                        // Output also writes the filter's code text into FilterExprCode.
                        Expression func = pexpr.Output(d, out FilterExprCode);
                        filter = Expression.Lambda<Func<EventCalendar, bool>>(func, d);
                    }
                    else
                        filter = null;
                    _currFilter = filter;
                    _currFilter0 = (_currFilter == null ? null : _currFilter.Compile());
                    // Entry layout: slot 0 holds the expression, slot 1 the code text and slot 2
                    // the delegate. The cache-hit branch reads the same slots.
                    data.Add(_currFilter);
                    data.Add(FilterExprCode);
                    data.Add(_currFilter0);
                    // A new key is added, and an existing key found during a refresh is
                    // overwritten, so a refresh never adds a duplicate key.
                    if (!refresh || !Predicates.ContainsKey(pkey))
                        Predicates.Add(pkey, data);
                    else
                        Predicates[pkey] = data;
                }
                else
                {
                    // On a cache hit, this instance takes the stored filter, code text and
                    // delegate.
                    _currFilter = data[0] as Expression<Func<EventCalendar, bool>>;
                    FilterExprCode = data[1] as string;
                    _currFilter0 = data[2] as Func<EventCalendar, bool>;
                }
                // The query generators build their page predicates on curr_lambda_para and join
                // them with the filter's body, so both must share the filter's parameter.
                if (_currFilter != null) curr_lambda_para = _currFilter.Parameters[0];
            }

        }
    }
}
