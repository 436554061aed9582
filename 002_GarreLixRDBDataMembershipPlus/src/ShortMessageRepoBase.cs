/*
 * Builds ordered, filtered queries over ShortMessage items for paged reads, either as a LINQ query
 * (GenQuery) or as SQL text parts (RepoSqlQuery). Both paths first apply the Sorter's order, then
 * add the key columns not already in its ForwardPath, and then add a sequence predicate from
 * GenSeqPredicates that selects items relative to lastItem, ANDed with the current filter.
 * InitQuery builds a filter, or takes it from a static cache shared by every provider, and stores
 * it in instance fields that the query methods read later. InitGlobalFilter maintains a static
 * built-in filter that new InitQuery calls fold into their filters, and it empties that cache.
 * GetEntityProperty renders one sort column of an item as text, either as a member path or as a
 * literal, recursing through referenced entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Linq.Expressions;
namespace GarreLix.RDB.Data.MembershipPlus {
   public abstract partial class ShortMessageRepoBase : IJointSet {
      
        /// <summary>
        /// Orders by ID first, ascending or descending as the Sorter says, before the ThenBy chain
        /// and the key columns are appended.
        /// </summary>
        public class QueryFromID : QueryProvider {
        
            /// <summary>
            /// The keys are names of sort columns appended as extra orderings in GenQuery and
            /// RepoSqlQuery.
            /// </summary>
            public QueryFromID(string[] keys)
            {
                _keys = keys;
            }
            /// <summary>
            /// The _keys initializer assigns the same array the constructor already stored, so the
            /// copy and the original share one keys array; only p is carried over beyond that.
            /// </summary>
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromID(_keys) {p = p, _keys = _keys};
            }

            /// <summary>
            /// Every failing step sets suc to false and returns null at once. On success it returns
            /// a deferred query that has not been enumerated yet.
            /// </summary>
            public override IEnumerable<ShortMessage> GenQuery(CallContext cntx, ShortMessage lastItem,  out bool suc)
        {
            IEnumerable<ShortMessage> Query;
            suc = true;
            if (Sorter.Ascending)
            {
                
                // When Source is IQueryable, the ordering stays an expression tree that the
                // underlying provider can translate; otherwise Enumerable.OrderBy sorts in memory.
                if (Source is IQueryable<ShortMessage>)
                    Query = (Source as IQueryable<ShortMessage>).OrderBy(d => d.ID);
                else
                    Query = Source.OrderBy(d => d.ID);
            }
            else
            {
                    
                if (Source is IQueryable<ShortMessage>)
                    Query = (Source as IQueryable<ShortMessage>).OrderByDescending(d => d.ID);
                else
                    Query = Source.OrderByDescending(d => d.ID);
            }
                
                
            // The ThenBy chain is attached after the ID ordering, so ID stays the primary sort
            // key.
            if (Sorter.CurrThenBy != null)
            {
                Sorter.CurrThenBy.Node.UpdateQuery(ref Query, out suc);
                if (!suc)
                    return null;
            }

            if (_keys != null && _keys.Length > 0)
            {
                // Matches go by sort-node name, so their order follows Sorter.ThenBys and not the
                // order of _keys.
                var clms = (from d in Sorter.ThenBys where _keys.Contains(d.Name) select d).ToArray();
                var fp = Sorter.ForwardPath;
                foreach (var sp in clms)
                {
                    if (sp.IsEntityAccess || (sp.PrevBy != null && sp.PrevBy.IsEntityAccess))
                        continue; //先跳过Entity临时的SortNode，按照Entity记录的关键属性补齐排序

                    bool skip = false;
                        foreach (var spath in fp)
                            if (spath.Name == sp.Name)//因为这些属性已经在ForwardPath中添加了相关排序，就不再次添加了
                            {
                                skip = true;
                                break;
                            }

                    if (!skip)
                    {
                        // Each appended key column takes the Sorter's current direction, so
                        // tie-breaking runs the same way as the primary order.
                        sp.CurrDir = Sorter.CurrDir;
                        SortNode Node;
                        // The Sorter's direction is passed again here; the new SortNode returned
                        // through Node is not used afterwards.
                        sp.Node.Append(ref Query, Sorter.Ascending, out Node, out suc);
                        if (!suc)
                            return null;
                    }
                }
            }
                
            Expression<Func<ShortMessage, bool>> Predicate1 = null;
            Func<ShortMessage, bool> pred0 = null;
            Func<ShortMessage, bool> Predicate0 = null;
            // Joining lambda bodies with AndAlso needs both sides to use the same
            // ParameterExpression instance. That is why the filter's own parameter is reused when
            // a filter exists, and otherwise one parameter is cached in curr_lambda_para.
            var plambdaPara = (_currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")) : curr_lambda_para));
            // Returns the sequence predicate in two forms, an expression for IQueryable sources
            // and a compiled delegate for in-memory ones; both stay null when no predicate is
            // needed.
            GenSeqPredicates(cntx, lastItem, _keys, plambdaPara, out Predicate1, out pred0, out suc);
            if (!suc)
                return null;

            if (_currFilter != null)
            {
                if (Predicate1 != null)
                {
                    // The expression form ANDs the bodies under the shared parameter. The delegate
                    // form composes the two compiled delegates, because the compiled sequence
                    // predicate cannot be merged with another expression.
                    Predicate1 = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(Predicate1.Body, _currFilter.Body), plambdaPara);
                    Predicate0 = d => pred0(d) && _currFilter0(d);
                }
                else
                {
                    // With no sequence predicate, the current filter alone becomes the predicate
                    // in both forms.
                    Predicate1 = _currFilter;
                    pred0 = _currFilter0;
                }
            }

            if (Predicate1 != null)
            {
                    
                // IQueryable gets the expression so it can be translated. Otherwise the combined
                // delegate is used if one was built, else pred0.
                if (Query is IQueryable<ShortMessage>)
                    Query = (Query as IQueryable<ShortMessage>).Where(Predicate1);
                else
                    Query = Query.Where(Predicate0 != null ? Predicate0 : pred0);
            }
                
            return Query;
        }
        }
      
        public partial class QueryFromCreatedDate : QueryProvider {
        
            public QueryFromCreatedDate(string[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new QueryFromCreatedDate(_keys) {p = p, _keys = _keys};
            }

        }
      
      public abstract partial class QueryProvider : QueryProviderBase {
        /// <summary>
        /// Dictionary keys cannot be null, so this instance stands in as the cache key when
        /// InitQuery is given no filter.
        /// </summary>
        static IExpressionNode _nullExprKey = new ShortMessageFilter();
        /// <summary>
        /// Static and shared by every provider instance; all access is under lock(Predicates). Each
        /// value holds three entries in a fixed order: filter expression, filter code string,
        /// compiled delegate.
        /// </summary>
        protected static Dictionary<IExpressionNode, System.Collections.ArrayList> Predicates = new Dictionary<IExpressionNode, System.Collections.ArrayList>();     
        protected static Dictionary<string, System.Collections.ArrayList> SeqFilters = new Dictionary<string, System.Collections.ArrayList>();

        /// <summary>
        /// Returns text for the column named by Node. With expr true the text is a member path, and
        /// with expr false it is a literal: a "yyyy-MM-dd HH:mm:ss.fff Utc" timestamp or "null".
        /// term is set true when the path ends at a column of this entity, and steps counts
        /// reference hops. Prefix true prepends "lastItem." to a path. An unknown name gives suc
        /// false and "".
        /// </summary>
        public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
        {
            expr = true;
            suc = true;
            // When the previous sort node is an entity access, item already holds the parent
            // object, so only the last Path segment is read.
            ShortMessage _e_ = GetItem(item, Node.PrevBy != null && Node.PrevBy.IsEntityAccess);
            switch (Node.Name)
            {
              // Worked example: with Path "" and Prefix true this yields "lastItem.ID"; with Path
              // "UpperRef." and Prefix false it yields "UpperRef.ID".
              case "ID":
                  
                term = true;
                if (Prefix)
                    return String.Format("lastItem.{0}{1}", this.Path, "ID");
                else
                    return String.Format("{0}{1}", this.Path, "ID");
                
              // Date columns are emitted as literal values in invariant culture with millisecond
              // precision, not as paths. The item's value is therefore read here, so _e_ must be
              // non-null.
              case "CreatedDate":
                  
                expr = false;
                term = true;
                return  String.Format("{0} Utc", _e_.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                
              case "MsgText":
                  
                term = true;
                if (Prefix)
                    return String.Format("lastItem.{0}{1}", this.Path, "MsgText");
                else
                    return String.Format("{0}{1}", this.Path, "MsgText");
                
              case "LastModified":
                  
                expr = false;
                term = true;
                // A nullable date with no value becomes the literal "null" instead of a timestamp.
                return  _e_.LastModified != null ? String.Format("{0} Utc", _e_.LastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)) : "null";
                
              // For columns that may be null, a null value on the item gives the literal "null"
              // with expr false, so callers compare against null instead of a member path. The
              // same pattern repeats for the nullable columns below.
              case "MsgData":
                  
                term = true;
                if (_e_.MsgData == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "MsgData");
                    else
                        return String.Format("{0}{1}", this.Path, "MsgData");
                }
                
              case "MsgDataLastModified":
                  
                expr = false;
                term = true;
                return  _e_.MsgDataLastModified != null ? String.Format("{0} Utc", _e_.MsgDataLastModified.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)) : "null";
                
              case "MsgDataLink":
                  
                term = true;
                if (_e_.MsgDataLink == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "MsgDataLink");
                    else
                        return String.Format("{0}{1}", this.Path, "MsgDataLink");
                }
                
              case "MsgDataMime":
                  
                term = true;
                if (_e_.MsgDataMime == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "MsgDataMime");
                    else
                        return String.Format("{0}{1}", this.Path, "MsgDataMime");
                }
                
              case "MsgTitle":
                  
                term = true;
                if (_e_.MsgTitle == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "MsgTitle");
                    else
                        return String.Format("{0}{1}", this.Path, "MsgTitle");
                }
                
              // ApplicationID, FromID and TypeID are never null-checked on the item; they always
              // render as a path.
              case "ApplicationID":
                  
                term = true;
                if (Prefix)
                    return String.Format("lastItem.{0}{1}", this.Path, "ApplicationID");
                else
                    return String.Format("{0}{1}", this.Path, "ApplicationID");
                
              case "FromID":
                  
                term = true;
                if (Prefix)
                    return String.Format("lastItem.{0}{1}", this.Path, "FromID");
                else
                    return String.Format("{0}{1}", this.Path, "FromID");
                
              case "TypeID":
                  
                term = true;
                if (Prefix)
                    return String.Format("lastItem.{0}{1}", this.Path, "TypeID");
                else
                    return String.Format("{0}{1}", this.Path, "TypeID");
                
              case "GroupID":
                  
                term = true;
                if (_e_.GroupID == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "GroupID");
                    else
                        return String.Format("{0}{1}", this.Path, "GroupID");
                }
                
              case "ReplyToID":
                  
                term = true;
                if (_e_.ReplyToID == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "ReplyToID");
                    else
                        return String.Format("{0}{1}", this.Path, "ReplyToID");
                }
                
              case "ToID":
                  
                term = true;
                if (_e_.ToID == null) {
                    expr = false;
                    return  "null";
                }
                else
                {
                    if (Prefix)
                        return String.Format("lastItem.{0}{1}", this.Path, "ToID");
                    else
                        return String.Format("{0}{1}", this.Path, "ToID");
                }
                
              // A navigation step needs the next sort node (CurrThenBy) to name the column on the
              // referenced entity, and fails without one. It counts a hop in steps and sets the
              // child provider's Path to this Path plus "Application_Ref." so that the child's
              // output carries the full navigation prefix.
              case "Application_Ref":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                var path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "Application_Ref");
                var pItem = _e_;
                    
                // The reference is loaded only when a context is available and it is not loaded
                // yet. The loaded entity is stored on the item, so later calls for the same item
                // reuse it.
                if (cntx != null && pItem.Application_Ref == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.Application_Ref = repo.LoadUpperApplication_Ref(cntx, pItem);
                }
                    
                string s0;
                    
                // The child is always called with Prefix false, so "lastItem." is added once here
                // at the outer level. It is added only when the child returned a path (expr true)
                // rather than a literal.
                if (Prefix)
                {
                    // The root ShortMessage is passed down; the child's GetItem walks the child's
                    // Path from that root to reach the referenced entity.
                    var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    if (expr)
                        s0 =  String.Format("lastItem.{0}", gepstr);
                    else
                        s0 =  gepstr;
                }
                else
                    s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                if (!suc)
                {
                    return null;
                }
                return s0;
                
              // UpperRef is an optional reference and is loaded only when ReplyToID has a value.
              // If it is still null after that, the result is the literal "null" with term and
              // expr false, instead of a path.
              case "UpperRef":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "UpperRef");
                pItem = _e_;
                    
                // Without a context no load is attempted, so an unloaded UpperRef falls into the
                // "null" literal branch below.
                if (cntx != null && pItem.ReplyToID != null && pItem.UpperRef == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.UpperRef = repo.LoadUpperUpperRef(cntx, pItem);
                }
                    
                if (pItem.UpperRef == null)
                {
                    term = false;
                    expr = false;
                    return "null";
                }
                else if (Node.CurrThenBy == null)
                {
                    term = false;
                    return null;
                }
                else
                {
                    if (Prefix)
                    {
                        var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if (expr)
                            s0 =  String.Format("lastItem.{0}", gepstr);
                        else
                            s0 =  gepstr;
                    }
                    else
                        s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                }
                if (!suc)
                {
                    return null;
                }
                return s0;
                
              // Same flow as Application_Ref: the reference is loaded on demand and is not
              // null-checked before the child renders its column.
              case "ShortMessageTypeRef":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "ShortMessageTypeRef");
                pItem = _e_;
                    
                if (cntx != null && pItem.ShortMessageTypeRef == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.ShortMessageTypeRef = repo.LoadUpperShortMessageTypeRef(cntx, pItem);
                }
                    
                if (Prefix)
                {
                    var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    if (expr)
                        s0 =  String.Format("lastItem.{0}", gepstr);
                    else
                        s0 =  gepstr;
                }
                else
                    s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                if (!suc)
                {
                    return null;
                }
                return s0;
                
              // Same optional pattern as UpperRef, keyed on GroupID: no group id means no load,
              // and the result is the literal "null".
              case "UserGroupRef":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "UserGroupRef");
                pItem = _e_;
                    
                if (cntx != null && pItem.GroupID != null && pItem.UserGroupRef == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.UserGroupRef = repo.LoadUpperUserGroupRef(cntx, pItem);
                }
                    
                if (pItem.UserGroupRef == null)
                {
                    term = false;
                    expr = false;
                    return "null";
                }
                else if (Node.CurrThenBy == null)
                {
                    term = false;
                    return null;
                }
                else
                {
                    if (Prefix)
                    {
                        var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if (expr)
                            s0 =  String.Format("lastItem.{0}", gepstr);
                        else
                            s0 =  gepstr;
                    }
                    else
                        s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                }
                if (!suc)
                {
                    return null;
                }
                return s0;
                
              // Required-style reference like Application_Ref: it is loaded when missing and then
              // rendered by the child provider without a null branch.
              case "User_FromID":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "User_FromID");
                pItem = _e_;
                    
                if (cntx != null && pItem.User_FromID == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.User_FromID = repo.LoadUpperUser_FromID(cntx, pItem);
                }
                    
                if (Prefix)
                {
                    var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    if (expr)
                        s0 =  String.Format("lastItem.{0}", gepstr);
                    else
                        s0 =  gepstr;
                }
                else
                    s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                if (!suc)
                {
                    return null;
                }
                return s0;
                
              // Optional reference keyed on ToID, handled like UpperRef and UserGroupRef.
              case "User_ToID":
                  
                if (Node.CurrThenBy == null) {
                    suc = false;
                    return null;
                }
                

                steps++;
                    
                path = Node.CurrThenBy.Provider.Path;
                Node.CurrThenBy.Provider.Path = String.Format("{0}{1}.", this.Path, "User_ToID");
                pItem = _e_;
                    
                if (cntx != null && pItem.ToID != null && pItem.User_ToID == null)
                {
                    var repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageRepo();
                    pItem.User_ToID = repo.LoadUpperUser_ToID(cntx, pItem);
                }
                    
                if (pItem.User_ToID == null)
                {
                    term = false;
                    expr = false;
                    return "null";
                }
                else if (Node.CurrThenBy == null)
                {
                    term = false;
                    return null;
                }
                else
                {
                    if (Prefix)
                    {
                        var gepstr = Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                        if (expr)
                            s0 =  String.Format("lastItem.{0}", gepstr);
                        else
                            s0 =  gepstr;
                    }
                    else
                        s0 =  Node.CurrThenBy.Provider.GetEntityProperty(cntx, _e_ as ShortMessage, Node.CurrThenBy, false, ref steps, ref term, out expr, out suc);
                    
                }
                if (!suc)
                {
                    return null;
                }
                return s0;
                
            }
            // Any property name not listed above is rejected by returning "" with suc false.
            suc = false;
            return "";
        }

        /// <summary>
        /// Resolves the ShortMessage this provider addresses by walking the dotted Path from item
        /// with reflection; an empty Path means item itself. Example: Path "A.B." gives segments
        /// ["A","B"]; with last false it reads item.A.B, and with last true only item.B. The result
        /// is null when the final object is not a ShortMessage.
        /// </summary>
        protected ShortMessage GetItem(object item, bool last)
        {
            if (Path.Trim() == "")
                return item as ShortMessage;
            var v = Path.TrimEnd('.').Split('.');
            var it = item;
            PropertyInfo p;
            if (last)
            {
                p = it.GetType().GetProperty(v[v.Length-1]);
                it = p.GetValue(it, null);
            }    
            else
            {
                for (int i = 0; i < v.Length; i++)
                {
                    p = it.GetType().GetProperty(v[i]);
                    it = p.GetValue(it, null);
                }
            }
            return it as ShortMessage;
        }

        /// <summary>
        /// The global built-in filter, shared by all providers, with its compiled form in
        /// BuildinFilter0; both are maintained by InitGlobalFilter.
        /// </summary>
        protected static Expression<Func<ShortMessage, bool>> BuildinFilter = null;
        protected static Func<ShortMessage, bool> BuildinFilter0 = null;

        /// <summary>
        /// Uses the cached filter for pexpr when one exists.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr)
        {
            InitQuery(pexpr, false);
        }
        /// <summary>
        /// Sets _currFilter, _currFilter0, FilterExprCode, LocalFilterExpr and CurrFilterExpr for
        /// pexpr. With refresh false, a cached entry is reused; with refresh true, the entry is
        /// rebuilt and replaced. The built-in filter that applies is the one current when the entry
        /// was built.
        /// </summary>
        public void InitQuery(IExpressionNode pexpr, bool refresh)
        {
            LocalFilterExpr = pexpr;
            var key = pexpr != null ? pexpr : _nullExprKey;
            ArrayList predRes;
            // The lock covers the whole if/else, so looking up, building and storing an entry
            // happen as one step.
            lock (Predicates)
            if (refresh || !Predicates.TryGetValue(key, out predRes))
            {
                predRes = new ArrayList();
                Expression<Func<ShortMessage, bool>> pred = null;
                if (pexpr != null)
                {
                    // When a built-in filter exists, its parameter is reused so that the bodies
                    // can be combined under one parameter.
                    var v_l = BuildinFilter == null ? Expression.Parameter(typeof(ShortMessage), "d") : BuildinFilter.Parameters[0];
                    // Output also writes the filter's code text into FilterExprCode, which is
                    // cached with the expression.
                    var expr = pexpr.Output(v_l, out FilterExprCode);
                    pred = Expression.Lambda<Func<ShortMessage, bool>>(expr, v_l);
                }
                else
                    pred = null;

                if (BuildinFilter == null)
                {
                    _currFilter = pred;
                    _currFilter0 = _currFilter == null ? null : _currFilter.Compile();
                }
                else if (pred != null)
                {
                    var v_l = BuildinFilter.Parameters[0];
                    // The built-in filter only restricts items whose IsRecorded is true. Example:
                    // IsRecorded false gives Not = true, so OrElse is true without evaluating the
                    // built-in body.
                    var n = Expression.Not(Expression.PropertyOrField(v_l, "IsRecorded"));
                    BinaryExpression expr = Expression.OrElse(n, BuildinFilter.Body);
                    _currFilter = Expression.Lambda<Func<ShortMessage, bool>>(Expression.AndAlso(expr, pred.Body), v_l);
                    _currFilter0 = _currFilter.Compile();
                }
                else
                {
                    var v_l = BuildinFilter.Parameters[0];
                    var n = Expression.Not(Expression.PropertyOrField(v_l, "IsRecorded"));
                    BinaryExpression expr = Expression.OrElse(n, BuildinFilter.Body);
                    _currFilter = Expression.Lambda<Func<ShortMessage, bool>>(expr, v_l);
                    _currFilter0 = _currFilter.Compile();
                }
                // The insertion order must match the index reads at 657–659: [0] expression, [1]
                // code, [2] delegate.
                predRes.Add(_currFilter);
                predRes.Add(FilterExprCode);
                predRes.Add(_currFilter0);

                // Without refresh the key was just found missing, so Add cannot hit a duplicate.
                // With refresh, an existing key is overwritten instead, because Add would throw on
                // it.
                if (!refresh || !Predicates.ContainsKey(key))
                    Predicates.Add(key, predRes);
                else
                    Predicates[key] = predRes;
                
            }
            else
            {
                _currFilter = predRes[0] as Expression<Func<ShortMessage, bool>>;
                FilterExprCode = predRes[1] as string;
                _currFilter0 = predRes[2] as Func<ShortMessage, bool>;
            }
            CurrFilterExpr = pexpr;

        }

        /// <summary>
        /// Each non-null call ANDs the new filter onto the existing built-in filter instead of
        /// replacing it, and returns the code text that Output produced.
        /// </summary>
        public static string InitGlobalFilter(IExpressionNode pexpr)
        {
            string code;
            // A null filter clears the global filter and the Predicates cache, whose entries
            // were combined with the old global filter.
            if (pexpr == null)
            {
                if (Predicates != null)
                    lock (Predicates) Predicates.Clear();
                BuildinFilter = null;
                BuildinFilter0 = null;
                return "";
            }

            // Cached per-filter entries embed the previous built-in filter, so they are dropped
            // whenever it changes.
            if (Predicates != null)
                lock (Predicates) Predicates.Clear();
                    
            if (BuildinFilter == null)
            {
                var v_l = Expression.Parameter(typeof(ShortMessage), "d");
                var expr = pexpr.Output(v_l, true, out code);
                BuildinFilter = Expression.Lambda<Func<ShortMessage, bool>>(expr, v_l);
                BuildinFilter0 = BuildinFilter.Compile();
            }
            else
            {
                // Reusing the existing parameter keeps both bodies bound to one
                // ParameterExpression in the combined lambda.
                var v_l = BuildinFilter.Parameters[0];
                var expr = pexpr.Output(v_l, true, out code);
                BinaryExpression bo = Expression.AndAlso(BuildinFilter.Body, expr);
                BuildinFilter = Expression.Lambda<Func<ShortMessage, bool>>(bo, v_l);
                BuildinFilter0 = BuildinFilter.Compile();
            }
            return code;
        }

        /// <summary>
        /// Drops one cached filter, so the next InitQuery with that key rebuilds it.
        /// </summary>
        public void RemoveFilter(IExpressionNode key){
            lock (Predicates) Predicates.Remove(key);
        }
                          
        /// <summary>
        /// SQL counterpart of GenQuery: it writes ordering, joins and filter text into a new
        /// SqlQueryExpr and SetRefTree. When _keys is missing it is derived once from the names in
        /// _skeys and kept on the instance.
        /// </summary>
        public SqlQueryExpr RepoSqlQuery(CallContext cntx, ShortMessageRepoBase repo, IRepoSpecs rspecs, ShortMessage lastItem, out bool suc, out SetRefTree joins)
        {        
            if (_keys == null && _skeys != null)
            {
                var l = new List<String>();
                foreach (var k in _skeys)
                    l.Add(k.Name);
                _keys = l.ToArray();
            }
            suc = true;
            SqlQueryExpr expr = new SqlQueryExpr();
            joins = new SetRefTree();
            // The Sorter's ordering is written first; the key columns are then added under the
            // same skip rules as in GenQuery.
            Sorter.ToSql(cntx, rspecs, expr, joins);
            if (_keys != null && _keys.Length > 0)
            {
                var clms = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
                var fp = Sorter.ForwardPath;
                foreach (var sp in clms)
                {
                    if (sp.IsEntityAccess || (sp.PrevBy != null && sp.PrevBy.IsEntityAccess))
                        continue; //先跳过Entity临时的SortNode，按照Entity记录的关键属性补齐排序
                    
                    bool skip = false;
                    foreach (var spath in fp)
                        if (spath.Name == sp.Name)//因为这些属性已经在ForwardPath中添加了相关排序，就不再次添加了
                        {
                           skip = true;
                           break;
                        }
                    if (!skip)
                    {
                        sp.CurrDir = Sorter.CurrDir;
                        sp.ToSql(cntx, rspecs, expr, joins);
                    }
                }
            }
            Expression<Func<ShortMessage, bool>> pred1 = null;
            Func<ShortMessage, bool> pred0 = null;
            var plambdaPara = (_currFilter != null ? _currFilter.Parameters[0] : (curr_lambda_para == null ? (curr_lambda_para = Expression.Parameter(typeof(ShortMessage), "d")) : curr_lambda_para));
            string fe;
            // Here only the returned expression node is used. It describes the rows that follow
            // lastItem and is null when no such condition applies.
            var SkipExpr = GenSeqPredicates(cntx, lastItem, _keys, plambdaPara, out pred1, out pred0, out suc);
            if (!suc)
                return null;

            // The filter parts are chained in a fixed order. Example: skip text A, current filter
            // B and context filter C become "( A ) And ( B ) And ( C )"; without B it becomes "( A
            // ) And ( C )".
            if (SkipExpr!=null)
            {   
                SkipExpr.ToSql(cntx, rspecs, expr, joins, lastItem, false, out fe);
                if (CurrFilterExpr != null)
                {
                    var filterexpr1 = new SqlQueryExpr();
                    CurrFilterExpr.ToSql(cntx, rspecs, filterexpr1, joins, lastItem, false, out fe);
                    expr.FilterExpr.Insert(0, "( ");
                    expr.FilterExpr.Append(" ) And ( " + filterexpr1.FilterExpr + " )");
                }
                // The CallContext can supply a per-entity filter, looked up by the name
                // "ShortMessage", and it is applied only when it is an IExpressionNode.
                if (cntx.ContextFilterExpr("ShortMessage") != null && cntx.ContextFilterExpr("ShortMessage") is IExpressionNode)
                {
                    var filter = cntx.ContextFilterExpr("ShortMessage") as IExpressionNode;
                    var filterexpr1 = new SqlQueryExpr();
                    filter.ToSql(cntx, rspecs, filterexpr1, joins, lastItem, false, out fe);
                    if (CurrFilterExpr != null)
                        expr.FilterExpr.Append(" And ( " + filterexpr1.FilterExpr + " )");
                    else
                    {
                        expr.FilterExpr.Insert(0, "( ");
                        expr.FilterExpr.Append(" ) And ( " + filterexpr1.FilterExpr + " )");
                    }
                }
            }
            else if (CurrFilterExpr != null)
            {
                // With no skip condition, the current filter writes straight into expr, and a
                // context filter then wraps it as "( B ) And ( C )".
                CurrFilterExpr.ToSql(cntx, rspecs, expr, joins, lastItem, false, out fe);
                if (cntx.ContextFilterExpr("ShortMessage") != null && cntx.ContextFilterExpr("ShortMessage") is IExpressionNode)
                {
                   var filter = cntx.ContextFilterExpr("ShortMessage") as IExpressionNode;
                   var filterexpr1 = new SqlQueryExpr();
                   filter.ToSql(cntx, rspecs, filterexpr1, joins, lastItem, false, out fe);
                   expr.FilterExpr.Insert(0, "( ");
                   expr.FilterExpr.Append(" ) And ( " + filterexpr1.FilterExpr + " )");
                }
            }
            else if (cntx.ContextFilterExpr("ShortMessage") != null && cntx.ContextFilterExpr("ShortMessage") is IExpressionNode)
            {
                // With only a context filter, it becomes the whole filter text.
                var filter = cntx.ContextFilterExpr("ShortMessage") as IExpressionNode;
                filter.ToSql(cntx, rspecs, expr, joins, lastItem, false, out fe);
            }
            // suc is still true here; every failing path has already returned null.
            return expr;

        }
        
      }
   }
   
   
    
}
