/*
 * Supplies sort nodes for four columns of the UserAssociations table (AssocCount, InteractCount,
 * LastAssoc, LastInteract). Each node either reorders the caller's IEnumerable<T> or writes an
 * ORDER BY fragment as SQL text. Each Append builds a lambda over the column: queryable sources
 * get the expression tree so their provider can translate it, and in-memory sequences get a
 * compiled delegate. ThenBy is chosen over OrderBy when the source is already ordered. UpdateQuery
 * applies one node and then recurses into CurrThenBy, so a chain of nodes yields one multi-key
 * ordering, while loadOptions fills _thenBys with the sorts that may follow a node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
  public abstract partial class UserAssociationRepoBase
: IJointSet
  {
    #region IJointSet Impl
    public partial class AssocCountSort : SortNode
    {
      /// <summary>
      /// Orders by AssocCount and reports success with this node as next. The lambda reads
      /// AssocCount from the element, or from Provider.Accessor when one is set. The as-cast leaves
      /// expr null unless that member is typed int?.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        // An explicit Asc overrides the node's own direction: Asc = false on a node whose
        // Ascending is true sorts descending, while null keeps Ascending.
        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        Expression<Func<T, int?>> expr;
        // Reuses the parameter kept in Provider.p when there is one, because expression trees bind
        // parameters by object identity rather than by name. A lambda over Provider.Accessor must
        // therefore use the very parameter the accessor was built on.
        ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
        if (Provider.Accessor == null)
          expr = Expression.Lambda(Expression.PropertyOrField(p, "AssocCount"), p) as Expression<Func<T, int?>>;
        else
          expr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "AssocCount"), p) as Expression<Func<T, int?>>;
        // The compiled delegate is used only by the in-memory branches. The queryable branches
        // pass the expression tree instead so the query provider can translate the key.
        var lambda = expr.Compile();
        // IOrderedQueryable is tested before IQueryable because every ordered queryable is also a
        // queryable. Falling through to OrderBy would replace earlier keys instead of adding a
        // secondary one.
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          // The same rule applies to in-memory sequences: an already ordered sequence gets ThenBy,
          // so earlier keys stay primary.
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          // Unordered input starts a new ordering. With int? keys, the default comparer puts null
          // values before any number when ascending.
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      /// <summary>
      /// Used when the caller already holds the element parameter p and an expression cac reaching
      /// the object that carries AssocCount. cac must be written in terms of p, or compiling the
      /// lambda throws.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        // Stores p as shared state so that later calls to the other overload on this Provider
        // reuse the same parameter object.
        Provider.p = p;
        var expr = Expression.Lambda(Expression.PropertyOrField(cac, "AssocCount"), p) as Expression<Func<T, int?>>;
        var lambda = expr.Compile();
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      /// <summary>
      /// Appends this column to the ORDER BY text in sqlexpr; only Ascending picks ASC or DESC
      /// here, since no Asc override reaches ToSql. Without an appended path, the column is
      /// qualified by rspecs.mapSchema("dbo") and the UserAssociations table, with table and column
      /// names wrapped in rspecs._elq and rspecs._erq. With a path, sqlexpr.CurrentPath is the
      /// prefix instead.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        // Example: an empty OrderExpr gives no prefix, so the first key is written bare, and any
        // later key is preceded by ", ".
        string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
        if (!sqlexpr.PathAppended)
          sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "AssocCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
        else
          sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "AssocCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
      }
      /// <summary>
      /// Builds the list of sorts offered after this one: eight column sorts with AssocCount left
      /// out, followed by three related-entity sorts. The nullable columns pass true for the
      /// nullable and wrapped arguments.
      /// </summary>
      protected override void loadOptions()
      {
        List<SortNode> opts = new List<SortNode>(new SortNode[] {
           new FromUserIDSort(false, false, false, false),
           new ToUserIDSort(false, false, false, false),
           new TypeIDSort(false, false, false, false),
           new CreateDateSort(false, false, false, false),
           new InteractCountSort(true, true, false, false),
           new LastAssocSort(true, true, false, false),
           new LastInteractSort(true, true, false, false),
           new VotesSort(true, true, false, false)
        });

        opts.AddRange(new SortNode[] {
           new UserAssociationTypeRefSort(false, false, false),
           new User_FromUserIDSort(false, false, false),
           new User_ToUserIDSort(false, false, false)
        } );

        // Below the top of a chain, every offered option is marked as not top-of-chain. At most
        // one sort from the previous node's ThenBys, the first that is a CurrTableSortBase, is
        // carried over as an extra option.
        if (!IsTopChain)
        {
          SortNode o;
          foreach (var opt in opts)
          {
            o = opt;
            o.IsTopChain = false;
          }

          if (PrevBy != null)
            foreach (var prevOpt in PrevBy.ThenBys)
            {
              o = prevOpt;
              if (o is CurrTableSortBase)
              {
                // Adds the previous node's own instance rather than a new one, so that object is
                // referenced from both option arrays.
                opts.Add(o);
                break;
              }
            }
        }

        // _thenBys is replaced wholesale on each call, so the options reflect IsTopChain and
        // PrevBy as they are at that moment.
        _thenBys = opts.ToArray();
      }
    }
    /// <summary>
    /// Sort node for the nullable InteractCount column; its Append overloads and ToSql follow the
    /// same pattern as AssocCountSort, with InteractCount as the key.
    /// </summary>
    public class InteractCountSort : SortNode
    {
      public InteractCountSort() : base() { }
      /// <summary>
      /// The three-argument form leaves IsBool at its default; the loadOptions lists in this file
      /// use the four-argument form.
      /// </summary>
      public InteractCountSort(bool nullable, bool wrapped, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsItemNamed = isnamed;
      }
      public InteractCountSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsBool = isbool;
        IsItemNamed = isnamed;
      }
      /// <summary>
      /// Returns a fresh node with default flags; none of this instance's settings are carried
      /// over.
      /// </summary>
      public override SortNode CreateNode()
      {
        return new InteractCountSort();
      }
      public override string Name
      {
        get { return "InteractCount"; }
      }
      public override string Property
      {
        get { return "InteractCount"; }
      }
      /// <summary>
      /// Always null, and assignments are ignored, so chaining goes through CurrThenBy rather than
      /// Next.
      /// </summary>
      public override SortNode Next
      {
        get { return null; }
        set { }
      }
      /// <summary>
      /// Applies this key first. If that succeeded and a follow-up node is selected, that node
      /// extends the ordering, and because Enum is already ordered by then, its Append takes a
      /// ThenBy branch. Suc ends as the result of the last node that ran.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode cb = default(SortNode);
        Append(ref  Enum, out cb, out Suc);
        if (cb.CurrThenBy != null && Suc)
          cb.CurrThenBy.UpdateQuery(ref Enum, out  Suc);
      }
      /// <summary>
      /// Passing null for Asc makes Append use the node's own Ascending.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Same branch selection as AssocCountSort.Append, keyed on InteractCount.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        Expression<Func<T, int?>> expr;
        ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
        if (Provider.Accessor == null)
          expr = Expression.Lambda(Expression.PropertyOrField(p, "InteractCount"), p) as Expression<Func<T, int?>>;
        else
          expr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "InteractCount"), p) as Expression<Func<T, int?>>;
        var lambda = expr.Compile();
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        // Records p in Provider.p before building the lambda over cac, as AssocCountSort does.
        Provider.p = p;
        var expr = Expression.Lambda(Expression.PropertyOrField(cac, "InteractCount"), p) as Expression<Func<T, int?>>;
        var lambda = expr.Compile();
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      /// <summary>
      /// Writes InteractCount into the ORDER BY text, with the same qualification and comma
      /// handling as AssocCountSort.ToSql.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
        if (!sqlexpr.PathAppended)
          sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "InteractCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
        else
          sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "InteractCount" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
      }

      /// <summary>
      /// Offers the other eight column sorts, AssocCount now included, plus the three
      /// related-entity sorts, with the same handling below the chain top.
      /// </summary>
      protected override void loadOptions()
      {
        List<SortNode> opts = new List<SortNode>(new SortNode[] {
          new FromUserIDSort(false, false, false, false),
          new ToUserIDSort(false, false, false, false),
          new TypeIDSort(false, false, false, false),
          new CreateDateSort(false, false, false, false),
          new AssocCountSort(true, true, false, false),
          new LastAssocSort(true, true, false, false),
          new LastInteractSort(true, true, false, false),
          new VotesSort(true, true, false, false)
        });

        opts.AddRange(new SortNode[] {
          new UserAssociationTypeRefSort(false, false, false),
          new User_FromUserIDSort(false, false, false),
          new User_ToUserIDSort(false, false, false)
        } );

        if (!IsTopChain)
        {
          SortNode o;
          foreach (var opt in opts)
          {
            o = opt;
            o.IsTopChain = false;
          }

          if (PrevBy != null)
            foreach (var prevOpt in PrevBy.ThenBys)
            {
              o = prevOpt;
              if (o is CurrTableSortBase)
              {
                opts.Add(o);
                break;
              }
            }
        }

        _thenBys = opts.ToArray();
      }
    }
    /// <summary>
    /// Sort node for the nullable LastAssoc timestamp. It differs from InteractCountSort only in
    /// the column name and in using DateTime? as the key type.
    /// </summary>
    public class  LastAssocSort : SortNode
    {
      public  LastAssocSort() : base() { }
      public  LastAssocSort(bool nullable, bool wrapped, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsItemNamed = isnamed;
      }
      public  LastAssocSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsBool = isbool;
        IsItemNamed = isnamed;
      }
      public override SortNode CreateNode()
      {
        return new LastAssocSort();
      }
      public override string Name
      {
        get { return "LastAssoc"; }
      }
      public override string Property
      {
        get { return "LastAssoc"; }
      }
      public override SortNode Next
      {
        get { return null; }
        set { }
      }
      /// <summary>
      /// Same chaining as InteractCountSort.UpdateQuery: this key first, then the selected
      /// follow-up node if Append succeeded.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode cb = default(SortNode);
        Append(ref  Enum, out cb, out Suc);
        if (cb.CurrThenBy != null && Suc)
          cb.CurrThenBy.UpdateQuery(ref Enum, out  Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append(ref Enum, null, out next, out Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        // The key must be a DateTime? member, otherwise the as-cast below leaves expr null.
        Expression<Func<T, DateTime?>> expr;
        ParameterExpression p = Provider.p == null ? Expression.Parameter(typeof(T), "d") : Provider.p;
        if (Provider.Accessor == null)
          expr = Expression.Lambda(Expression.PropertyOrField(p, "LastAssoc"), p) as Expression<Func<T, DateTime?>>;
        else
          expr = Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "LastAssoc"), p) as Expression<Func<T, DateTime?>>;
        var lambda = expr.Compile();
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          // In memory, ascending order places null LastAssoc values before every date.
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = this;

        bool asco = Asc.HasValue ? Asc.Value : Ascending;
        Provider.p = p;
        // cac must be built on p, the parameter just stored in Provider.p.
        var expr = Expression.Lambda(Expression.PropertyOrField(cac, "LastAssoc"), p) as Expression<Func<T, DateTime?>>;
        var lambda = expr.Compile();
        if (Enum is IOrderedQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedQueryable<T>).ThenBy(expr);
          else
            Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(expr);
        }
        else if (Enum is IQueryable<T>)
        {
          if (asco)
            Enum = (Enum as IQueryable<T>).OrderBy(expr);
          else
            Enum = (Enum as IQueryable<T>).OrderByDescending(expr);
        }
        else if (Enum is IOrderedEnumerable<T>)
        {
          if (asco)
            Enum = (Enum as IOrderedEnumerable<T>).ThenBy(lambda);
          else
            Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(lambda);
        }
        else
        {
          if (asco)
            Enum = Enum.OrderBy(lambda);
          else
            Enum = Enum.OrderByDescending(lambda);
        }
      }
      /// <summary>
      /// Emits LastAssoc ASC or DESC, qualified the same way as the other columns.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        string pref = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
        if (!sqlexpr.PathAppended)
          sqlexpr.OrderExpr.Append(pref + rspecs.mapSchema("dbo") + rspecs._elq + "UserAssociations" + rspecs._erq + "." + rspecs._elq + "LastAssoc" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
        else
          sqlexpr.OrderExpr.Append(pref + sqlexpr.CurrentPath + rspecs._elq + "LastAssoc" + rspecs._erq + " " + (Ascending ? "ASC" : "DESC"));
      }
      /// <summary>
      /// Leaves LastAssoc out of the offered columns and otherwise matches the option lists above.
      /// </summary>
      protected override void loadOptions()
      {
        List<SortNode> opts = new List<SortNode>(new SortNode[] {
           new FromUserIDSort(false, false, false, false),
           new ToUserIDSort(false, false, false, false),
           new TypeIDSort(false, false, false, false),
           new CreateDateSort(false, false, false, false),
           new AssocCountSort(true, true, false, false),
           new InteractCountSort(true, true, false, false),
           new LastInteractSort(true, true, false, false),
           new VotesSort(true, true, false, false)
        });

        opts.AddRange(new SortNode[] {
           new UserAssociationTypeRefSort(false, false, false),
           new User_FromUserIDSort(false, false, false),
           new User_ToUserIDSort(false, false, false)
        } );

        if (!IsTopChain)
        {
          SortNode o;
          foreach (var opt in opts)
          {
            o = opt;
            o.IsTopChain = false;
          }

          if (PrevBy != null)
            foreach (var prevOpt in PrevBy.ThenBys)
            {
              o = prevOpt;
              if (o is CurrTableSortBase)
              {
                opts.Add(o);
                break;
              }
            }
        }

        _thenBys = opts.ToArray();
      }
    }
    public partial class  LastInteractSort : SortNode
    {
      /// <summary>
      /// Sort node for LastInteract, giving its constructors, naming, chaining and the Append
      /// overload without an explicit direction.
      /// </summary>
      public  LastInteractSort() : base() { }
      public  LastInteractSort(bool nullable, bool wrapped, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsItemNamed = isnamed;
      }
      public  LastInteractSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
        : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsBool = isbool;
        IsItemNamed = isnamed;
      }
      public override SortNode CreateNode()
      {
        return new LastInteractSort();
      }
      public override string Name
      {
        get { return "LastInteract"; }
      }
      public override string Property
      {
        get { return "LastInteract"; }
      }
      public override SortNode Next
      {
        get { return null; }
        // Assignments are discarded, as in the other nodes.
        set { }
      }
      /// <summary>
      /// Applies LastInteract, then hands the ordered sequence to CurrThenBy when one is selected
      /// and Append succeeded.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode cb = default(SortNode);
        Append(ref  Enum, out cb, out Suc);
        if (cb.CurrThenBy != null && Suc)
          cb.CurrThenBy.UpdateQuery(ref Enum, out  Suc);
      }
      /// <summary>
      /// Forwards with a null Asc, so the direction comes from Ascending.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append(ref Enum, null, out next, out Suc);
      }

    }
    #endregion IJointSet Impl
  }
}
