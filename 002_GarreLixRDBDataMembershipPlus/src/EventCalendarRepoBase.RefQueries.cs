/*
 * Nested query providers build ordered and filtered EventCalendar sequences that resume after a
 * given last item. Each GenQuery starts from Source and stays on the IQueryable path when Source
 * is queryable, so sorting and filtering remain expression trees; otherwise it uses in-memory
 * LINQ. Sort keys are appended through Sorter and SortNode. GenSeqPredicates then builds the
 * continuation predicates from lastItem, which are AND-ed with the current filter (_currFilter)
 * and applied with Where. Any step that reports suc false makes GenQuery return null. The
 * reference providers get their SortToken keys through the constructor, and CreateCopy carries p
 * and those keys into a new instance.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
public abstract partial class EventCalendarRepoBase 
{ 
public partial class QueryFromUserID : QueryProvider
{
/// <summary>
/// Orders by UserID first, in the direction given by Sorter.Ascending. It then applies the current
/// then-by, and after that any requested keys not yet on the sort path, before filtering.
/// </summary>
public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
{
    suc = true;
    // The queryable branch uses Queryable.OrderBy so a query provider can translate the sort. Its
    // result is cast to IEnumerable so that both branches give baseSeq the same static type.
    var baseSeq = Sorter.Ascending ? ((Source is IQueryable<EventCalendar>) ? (IEnumerable<EventCalendar>)Source.AsQueryable().OrderBy(d => d.UserID) : Source.OrderBy(d => d.UserID)) : ((Source is IQueryable<EventCalendar>) ? (IEnumerable<EventCalendar>)Source.AsQueryable().OrderByDescending(d => d.UserID) : Source.OrderByDescending(d => d.UserID));
    SortNode node;
    if(Sorter.CurrThenBy != null)
    {
        // UpdateQuery replaces baseSeq through ref. On failure the method returns null with suc
        // already false.
        Sorter.CurrThenBy.Node.UpdateQuery(ref baseSeq, out suc);
        if(!suc) return null;
    }
    if(_keys != null && _keys.Length > 0)
    {
        // Candidates are taken in Sorter.ThenBys order, not in _keys order. A name in _keys with
        // no matching then-by is silently ignored.
        var kcol = Sorter.ThenBys.Where(d => _keys.Contains(d.Name));
        var path = Sorter.ForwardPath;
        foreach(var k in kcol)
        {
            // Keys that access an entity, or that directly follow one, are not appended here.
            if(k.IsEntityAccess || (k.PrevBy != null &&  k.PrevBy.IsEntityAccess)) continue;
            bool found = false;
            // A key already on ForwardPath is skipped, so the same property is not sorted on
            // twice.
            foreach(var t in path) { if(t.Name == k.Name) { found = true; break; } }
            if(!found)
            {
                // This sets the direction on the shared token itself before appending, so the
                // token keeps Sorter.CurrDir after the call returns.
                k.CurrDir = Sorter.CurrDir;
                k.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
                if(!suc) return null;
            }
        }
    }
    Expression<Func<EventCalendar, bool>> predicates = null;
    Func<EventCalendar, bool> pred0 = null;
    Func<EventCalendar, bool> filter0 = null;
    // When a filter exists, its own parameter must be reused, so the AndAlso body built below
    // refers to a single lambda parameter. Otherwise a parameter named d is created once and
    // cached in curr_lambda_para.
    ParameterExpression lambda_para = (_currFilter != null) ? (_currFilter.Parameters[0]) : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d")));
    GenSeqPredicates(cntx, lastItem, _keys,  lambda_para, out predicates, out pred0, out suc); if(!suc) return null;
    
    // With both a filter and continuation predicates present, the expression and delegate forms
    // are combined. With only a filter, the filter is used as is. With neither, predicates stays
    // null and no Where is added.
    if(_currFilter != null){
        if(predicates != null){ predicates = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(predicates.Body, _currFilter.Body), lambda_para);
            filter0 = d => pred0(d) && _currFilter0(d); }else { predicates = _currFilter; pred0 = _currFilter0;}}
    // Queryable sequences get the expression. In-memory ones get filter0 when both parts exist,
    // and pred0 otherwise.
    if(predicates != null){ baseSeq = (baseSeq is IQueryable<EventCalendar>) ? baseSeq.AsQueryable().Where(predicates) : baseSeq.Where(filter0 ?? pred0); }
    return baseSeq;
}
}
/// <summary>
/// Sorts on the primary Sorter node, then on every token in _skeys, in array order and without the
/// path checks used by QueryFromUserID.
/// </summary>
public class QueryFromApplication_Ref : QueryProvider
{
    /// <summary>
    /// Set identifier for this provider. Every provider in this file reports EventCalendarSetDS as
    /// its parent.
    /// </summary>
    public override string SetTypeID { get => "Application_SetDS"; }
    public override string ParentSetTypeID { get { return "EventCalendarSetDS";} }
    public QueryFromApplication_Ref(SortToken[] keys)
    {
        _skeys = keys;
    }
    /// <summary>
    /// The copy receives the same SortToken array reference, so changes to a token through either
    /// instance are seen by both.
    /// </summary>
    public override QueryGenerator CreateCopy() => new QueryFromApplication_Ref(_skeys) { p=p, _skeys=_skeys};
    public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
    {
        suc = true;
        // Select(d => d) only gives a fresh sequence over Source, queryable when Source is. Both
        // Ascending branches produce the same thing, and the actual ordering comes from
        // Sorter.Node.Append.
        var baseSeq = (Sorter.Ascending) ? ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d)) : ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
        SortNode node;
        // Append outputs the node it added. That node may be null, which is checked before its
        // then-by is used.
        Sorter.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
        if(!suc) return null;
        if(node != null && node.CurrThenBy != null)
        {
            // Unlike QueryFromUserID, the then-by here is taken from the node just appended, not
            // from Sorter.
            node.CurrThenBy.UpdateQuery(ref baseSeq, out suc);
            if(!suc) return null;
        }
        
        if(_skeys != null && _skeys.Length > 0)
        {
            foreach(var k in _skeys)
            {
                // node is overwritten on each append. Only the value from the primary append is
                // used above.
                k.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
                if(!suc) return null;
            }
        }
        
        Expression<Func<EventCalendar, bool>> predicates = null;
        Func<EventCalendar, bool> pred0 = null;
        Func<EventCalendar, bool> filter0 = null;
        // The parameter is chosen as in QueryFromUserID so that the filter body and the
        // continuation predicates share it.
        ParameterExpression lambda_para = (_currFilter != null) ? (_currFilter.Parameters[0]) : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d")));
        // The continuation predicates are built from the sort token names, in the same order they
        // were appended. A null _skeys gives no names, as the loop above tolerates it.
        GenSeqPredicates(cntx, lastItem, ((_skeys ?? new SortToken[0]).Select(d => d.Name).ToList()).ToArray(),  lambda_para, out predicates, out pred0, out suc); if(!suc) return null;
        
        // Combination rules are the same as in QueryFromUserID. For example, a filter plus one
        // continuation predicate gives a single AndAlso lambda over one parameter.
        if(_currFilter != null){
            if(predicates != null){ predicates = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(predicates.Body, _currFilter.Body), lambda_para);
                filter0 = d => pred0(d) && _currFilter0(d); }else { predicates = _currFilter; pred0 = _currFilter0;}}
        if(predicates != null){ baseSeq = (baseSeq is IQueryable<EventCalendar>) ? baseSeq.AsQueryable().Where(predicates) : baseSeq.Where(filter0 ?? pred0); }
        return baseSeq;
    }
}
/// <summary>
/// Same pipeline as QueryFromApplication_Ref, differing only in the reported SetTypeID.
/// </summary>
public class QueryFromEventTypeRef : QueryProvider
{
    public override string SetTypeID { get => "EventTypeSetDS"; }
    public override string ParentSetTypeID { get { return "EventCalendarSetDS";} }
    public QueryFromEventTypeRef(SortToken[] keys)
    {
        _skeys = keys;
    }
    /// <summary>
    /// The copy shares the key array with this instance.
    /// </summary>
    public override QueryGenerator CreateCopy() => new QueryFromEventTypeRef(_skeys) { p=p, _skeys=_skeys};
    public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
    {
        suc = true;
        // Identity projection; the ordering is added by the appends that follow.
        var baseSeq = (Sorter.Ascending) ? ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d)) : ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
        SortNode node;
        Sorter.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
        if(!suc) return null;
        if(node != null && node.CurrThenBy != null)
        {
            node.CurrThenBy.UpdateQuery(ref baseSeq, out suc);
            if(!suc) return null;
        }
        
        if(_skeys != null && _skeys.Length > 0)
        {
            foreach(var k in _skeys)
            {
                k.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
                if(!suc) return null;
            }
        }
        
        Expression<Func<EventCalendar, bool>> predicates = null;
        Func<EventCalendar, bool> pred0 = null;
        Func<EventCalendar, bool> filter0 = null;
        ParameterExpression lambda_para = (_currFilter != null) ? (_currFilter.Parameters[0]) : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d")));
        // Predicate names follow _skeys order, matching the appended sort order.
        GenSeqPredicates(cntx, lastItem, ((_skeys ?? new SortToken[0]).Select(d => d.Name).ToList()).ToArray(),  lambda_para, out predicates, out pred0, out suc); if(!suc) return null;
        
        if(_currFilter != null){
            if(predicates != null){ predicates = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(predicates.Body, _currFilter.Body), lambda_para);
                filter0 = d => pred0(d) && _currFilter0(d); }else { predicates = _currFilter; pred0 = _currFilter0;}}
        if(predicates != null){ baseSeq = (baseSeq is IQueryable<EventCalendar>) ? baseSeq.AsQueryable().Where(predicates) : baseSeq.Where(filter0 ?? pred0); }
        return baseSeq;
    }
}
/// <summary>
/// Same pipeline as QueryFromApplication_Ref, with UserGroupSetDS as its set identifier.
/// </summary>
public class QueryFromUserGroupRef : QueryProvider
{
    public override string SetTypeID { get => "UserGroupSetDS"; }
    public override string ParentSetTypeID { get { return "EventCalendarSetDS";} }
    public QueryFromUserGroupRef(SortToken[] keys)
    {
        _skeys = keys;
    }
    /// <summary>
    /// The copy shares the key array with this instance.
    /// </summary>
    public override QueryGenerator CreateCopy() => new QueryFromUserGroupRef(_skeys) { p=p, _skeys=_skeys};
    public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
    {
        suc = true;
        var baseSeq = (Sorter.Ascending) ? ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d)) : ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
        SortNode node;
        Sorter.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
        if(!suc) return null;
        if(node != null && node.CurrThenBy != null)
        {
            node.CurrThenBy.UpdateQuery(ref baseSeq, out suc);
            if(!suc) return null;
        }
        
        if(_skeys != null && _skeys.Length > 0)
        {
            foreach(var k in _skeys)
            {
                k.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
                if(!suc) return null;
            }
        }
        
        Expression<Func<EventCalendar, bool>> predicates = null;
        Func<EventCalendar, bool> pred0 = null;
        Func<EventCalendar, bool> filter0 = null;
        ParameterExpression lambda_para = (_currFilter != null) ? (_currFilter.Parameters[0]) : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d")));
        // A null _skeys gives an empty name list, so only the primary sort contributes to
        // continuation.
        GenSeqPredicates(cntx, lastItem, ((_skeys ?? new SortToken[0]).Select(d => d.Name).ToList()).ToArray(),  lambda_para, out predicates, out pred0, out suc); if(!suc) return null;
        
        if(_currFilter != null){
            if(predicates != null){ predicates = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(predicates.Body, _currFilter.Body), lambda_para);
                filter0 = d => pred0(d) && _currFilter0(d); }else { predicates = _currFilter; pred0 = _currFilter0;}}
        if(predicates != null){ baseSeq = (baseSeq is IQueryable<EventCalendar>) ? baseSeq.AsQueryable().Where(predicates) : baseSeq.Where(filter0 ?? pred0); }
        return baseSeq;
    }
}
/// <summary>
/// Same pipeline as QueryFromApplication_Ref. It reports the same UserSetDS identifier as
/// QueryFromUser_CreatedUserID, so the two are told apart by class, not by SetTypeID.
/// </summary>
public class QueryFromUser_UserID : QueryProvider
{
    public override string SetTypeID { get => "UserSetDS"; }
    public override string ParentSetTypeID { get { return "EventCalendarSetDS";} }
    public QueryFromUser_UserID(SortToken[] keys)
    {
        _skeys = keys;
    }
    /// <summary>
    /// The copy shares the key array with this instance.
    /// </summary>
    public override QueryGenerator CreateCopy() => new QueryFromUser_UserID(_skeys) { p=p, _skeys=_skeys};
    public override IEnumerable<EventCalendar> GenQuery(CallContext cntx, EventCalendar lastItem, out bool suc)
    {
        suc = true;
        var baseSeq = (Sorter.Ascending) ? ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d)) : ((Source is IQueryable<EventCalendar>) ? Source.AsQueryable().Select(d => d) : Source.Select(d => d));
        SortNode node;
        Sorter.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
        if(!suc) return null;
        if(node != null && node.CurrThenBy != null)
        {
            node.CurrThenBy.UpdateQuery(ref baseSeq, out suc);
            if(!suc) return null;
        }
        
        if(_skeys != null && _skeys.Length > 0)
        {
            foreach(var k in _skeys)
            {
                k.Node.Append(ref baseSeq, Sorter.Ascending, out node, out suc);
                if(!suc) return null;
            }
        }
        
        Expression<Func<EventCalendar, bool>> predicates = null;
        Func<EventCalendar, bool> pred0 = null;
        Func<EventCalendar, bool> filter0 = null;
        ParameterExpression lambda_para = (_currFilter != null) ? (_currFilter.Parameters[0]) : (curr_lambda_para ?? (curr_lambda_para = Expression.Parameter(typeof(EventCalendar), "d")));
        // Continuation names come from _skeys in array order.
        GenSeqPredicates(cntx, lastItem, ((_skeys ?? new SortToken[0]).Select(d => d.Name).ToList()).ToArray(),  lambda_para, out predicates, out pred0, out suc); if(!suc) return null;
        
        if(_currFilter != null){
            if(predicates != null){ predicates = Expression.Lambda<Func<EventCalendar, bool>>(Expression.AndAlso(predicates.Body, _currFilter.Body), lambda_para);
                filter0 = d => pred0(d) && _currFilter0(d); }else { predicates = _currFilter; pred0 = _currFilter0;}}
        if(predicates != null){ baseSeq = (baseSeq is IQueryable<EventCalendar>) ? baseSeq.AsQueryable().Where(predicates) : baseSeq.Where(filter0 ?? pred0); }
        return baseSeq;
    }
}
public partial class QueryFromUser_CreatedUserID : QueryProvider
{
    /// <summary>
    /// Shares UserSetDS with QueryFromUser_UserID. Only the class tells the two providers apart.
    /// </summary>
    public override string SetTypeID { get => "UserSetDS"; }
    public override string ParentSetTypeID { get { return "EventCalendarSetDS";} }
    public QueryFromUser_CreatedUserID(SortToken[] keys)
    {
        _skeys = keys;
    }
    /// <summary>
    /// As in the other providers, p and the key array reference are carried into the new instance.
    /// </summary>
    public override QueryGenerator CreateCopy() => new QueryFromUser_CreatedUserID(_skeys) { p=p, _skeys=_skeys};
}
}	
}
