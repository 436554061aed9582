/*
 * Defines ordering nodes for the EventCalendar repository that sort on the SubTitle, ApplicationID
 * and CreatedUserID string columns, plus the follow-up sort options for the EventStatus node. Each
 * node can order an in-memory or queryable sequence through its Append overloads, or write an
 * ORDER BY term through ToSql. UpdateQuery applies a node's own ordering and then recurses into
 * the node chosen in CurrThenBy, so one call walks a whole chain of sorts. Each loadOptions fills
 * _thenBys with the sorts that may follow the current one, leaving out the node's own column. The
 * Append overloads share the parameter held in Provider.p, so the path-aware overload can set it
 * for later plain calls.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Collections;

    public abstract partial class EventCalendarRepoBase : IJointSet
    {

        public partial class  EventStatusSort : SortNode
        {

           #region loadOptions

           /// <summary>
           /// Builds the options that may follow an EventStatus ordering: the other column sorts of
           /// EventCalendar, then the reference sorts, stored in _thenBys in that order.
           /// </summary>
           protected override void loadOptions()
           {
              // Column sorts, each made with nullable set by the first flag; IDSort through
              // TitleSort pass false and the rest pass true, and EventTypeIDSort alone also sets
              // the wrapped flag. EventStatusSort itself is absent from the list.
              var thenbys = new List<SortNode>()
                  {
                     new IDSort(false,false,false,false),
                     new CreateDateSort(false,false,false,false),
                     new EventDurationSort(false,false,false,false),
                     new StartDateSort(false,false,false,false),
                     new TitleSort(false,false,false,false),
                     new SubTitleSort(true,false,false,false),
                     new ApplicationIDSort(true,false,false,false),
                     new CreatedUserIDSort(true,false,false,false),
                     new EventTypeIDSort(true,true,false,false),
                     new GroupIDSort(true,false,false,false),
                     new UserIDSort(true,false,false,false)
                  }
                  ;

              // Reference sorts are built with three flags and appended after the column sorts, so
              // indexes 0 to 10 hold column sorts and 11 to 15 hold reference sorts.
              List<SortNode> thenbys_add = 
                  new List<SortNode>()
                  {
                     new Application_RefSort(true,false,false),
                     new EventTypeRefSort(true,false,false),
                     new UserGroupRefSort(true,false,false),
                     new User_UserIDSort(true,false,false),
                     new User_CreatedUserIDSort(true,false,false)
                  }
                  ;

              thenbys.AddRange(thenbys_add);
              // When this node is not the head of the chain, every option takes on that state, and
              // one extra option may be borrowed from the previous node.
              if(!this.IsTopChain)
              {
                  foreach(SortNode sn in thenbys)
                  {
                      sn.IsTopChain = false;
                  }

                  // PrevBy is null for a node with no predecessor; in that case nothing is
                  // borrowed.
                  if (this.PrevBy != null)
                  {
                     // Scans the previous node's options in order and adds only the first
                     // CurrTableSortBase; the break stops after one, so the array ends up 16 or 17
                     // long.
                     foreach(SortNode tsn in this.PrevBy.ThenBys)
                     {
                         CurrTableSortBase tb = tsn as CurrTableSortBase;
                        
                         if (tb != null)
                         {
                             thenbys.Add(tb);
                             break;
                         }
                     }
                  }
              }

              // The list is frozen into an array here; anything added to the list later would not
              // reach _thenBys.
              this._thenBys = thenbys.ToArray();

           }
 
           #endregion

        }


        /// <summary>
        /// Sort node for the EventCalendar SubTitle column, a string member on the entity and a
        /// column in SQL.
        /// </summary>
        public class SubTitleSort : SortNode
        {

           #region Constructors
       
           /// <summary>
           /// Parameterless form returned by CreateNode; all flags keep their defaults.
           /// </summary>
           public SubTitleSort()
           {
           }

           /// <summary>
           /// Three-flag form sets nullability, null wrapping and item naming but leaves IsBool at
           /// whatever the base holds.
           /// </summary>
           public SubTitleSort(
               bool nullable, bool wrapped, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsItemNamed = isnamed;
           }

           /// <summary>
           /// Constructs an instance of the SortNode
           /// </summary>
           public SubTitleSort(
               bool nullable, bool wrapped, bool isbool, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsBool = isbool;
              this.IsItemNamed = isnamed;
           }

           #endregion

           #region SortNode implementation

           /// <summary>
           /// Returns a new, unconfigured node for the same column, not a copy of this node's
           /// flags.
           /// </summary>
           public override SortNode CreateNode()
           {
              return new SubTitleSort();
           }

           public override string Name
           {
               get { return "SubTitle"; }
           }

           public override string Property
           {
              get { return "SubTitle"; }
           }

           /// <summary>
           /// The node never links forward through Next: the getter always returns null and the
           /// setter drops the value, so chaining goes only through CurrThenBy.
           /// </summary>
           public override SortNode Next
           {
              get { return null; }
              set { }
           }

           /// <summary>
           /// Applies this ordering, then hands the sequence to the follow-up node selected in
           /// CurrThenBy, which repeats the same step; recursion ends at the first node whose
           /// CurrThenBy is null or whose Append reports failure. For a chain SubTitle then
           /// ApplicationID, the first call adds OrderBy on SubTitle and the second adds ThenBy on
           /// ApplicationID over the ordered result.
           /// </summary>
           public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
           {
              SortNode next;
              Append(ref Enum, out next, out Suc);
              // next is always this node, so this reads this node's own CurrThenBy; the Append
              // shown here always sets Suc to true.
              if (next.CurrThenBy != null && Suc)
              {
                 next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
              }
           }

           /// <summary>
           /// Overload without a direction: passes null so the node's own Ascending setting
           /// decides.
           /// </summary>
           public override void Append<T>(ref IEnumerable<T> Enum, 
               out SortNode next, out bool Suc)
           {
              Append<T>(ref Enum, null, out next, out Suc);
           }
           
           /// <summary>
           /// Orders Enum by SubTitle and returns the new sequence through the same ref, choosing
           /// OrderBy or ThenBy by what Enum already is.
           /// </summary>
           public override void Append<T>(ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {          
              Suc = true;
              next = this;
              // An explicit Asc overrides the node's Ascending value; null falls back to it.
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              // Reuses the parameter stored in Provider.p, which the path-aware overload below
              // sets, so both overloads can build lambdas on the same parameter; if none is
              // stored, a fresh parameter of type T named d is made.
              var param = Provider.p??Expression.Parameter(typeof(T),"d");

              // Without an Accessor the key is d.SubTitle; with one, SubTitle is read from the
              // Accessor expression while the lambda keeps param as its parameter. The member must
              // be a string, since the as cast yields null for any other lambda type.
              Expression<Func<T,string>> sexpr = 
                  Provider.Accessor==null?
                  Expression.Lambda(Expression.PropertyOrField(param,"SubTitle"), new ParameterExpression[]{param}) as Expression<Func<T,string>>:
                      Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "SubTitle"), new ParameterExpression[]{param}) as Expression<Func<T,string>>;

              // The compiled delegate serves the in-memory branches; the queryable branches take
              // the expression tree so a LINQ provider can translate it.
              Func<T, string> expr = sexpr.Compile();
              
              // The checks run from most specific to least: an IOrderedQueryable is also an
              // IQueryable, so testing it first is what turns a second sort into ThenBy instead of
              // a new OrderBy that would discard the earlier order.
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 // An unordered query starts a new ordering on SubTitle.
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 // An already ordered in-memory sequence keeps its earlier keys and gets SubTitle
                 // as a tie-breaker.
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 // Any other sequence, such as a plain list or array, starts an in-memory ordering
                 // with the compiled delegate.
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Path-aware form: the key is cac.SubTitle with p as the lambda parameter, so cac is
           /// expected to be an expression built on p.
           /// </summary>
           public override void Append<T>(ParameterExpression p, Expression cac, 
               ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {
              Suc = true;
              next = this;
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              // Stores p in the shared Provider.p, so later calls to the other Append overload
              // reuse this parameter instead of making a new one.
              Provider.p = p;
              Expression<Func<T, string>> sexpr = 
                     Expression.Lambda(Expression.PropertyOrField(cac,"SubTitle"), new ParameterExpression[]{p}) as Expression<Func<T,string>>;
              Func<T, string> expr = sexpr.Compile();
              
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Adds this column to the ORDER BY text held in sqlexpr.OrderExpr; direction comes from
           /// Ascending alone, since ToSql takes no override.
           /// </summary>
           public override void ToSql(
              CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
           {
              // A separator is needed only when earlier sorts already wrote a term: with OrderExpr
              // holding a prior ID term, this term follows a comma and space; with it empty
              // nothing precedes it.
              string delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
              // Without an appended path the column is qualified by the mapped dbo schema and the
              // quoted EventCalendar table; if _elq and _erq were [ and ], the tail would read
              // [EventCalendar].[SubTitle] ASC.
              if (!sqlexpr.PathAppended)
              {
                 sqlexpr.OrderExpr.Append(
                        delim + rspecs.mapSchema("dbo") 
                            + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "SubTitle" + rspecs._erq
                        + " " + (Ascending?"ASC":"DESC")
                 );
              }
              else
              {
                 // When a path was appended, CurrentPath already supplies the qualifier, so only
                 // the quoted column and direction follow it.
                 sqlexpr.OrderExpr.Append(
                     delim + sqlexpr.CurrentPath + rspecs._elq + "SubTitle" + rspecs._erq
                     + " " + (Ascending ? "ASC" : "DESC")
                 );
              }
           }

           #endregion

           #region loadOptions

           /// <summary>
           /// Same option set as the EventStatus node, with EventStatusSort in place of
           /// SubTitleSort.
           /// </summary>
           protected override void loadOptions()
           {
              var thenbys = new List<SortNode>()
                  {
                     new IDSort(false,false,false,false),
                     new CreateDateSort(false,false,false,false),
                     new EventDurationSort(false,false,false,false),
                     new StartDateSort(false,false,false,false),
                     new TitleSort(false,false,false,false),
                     new EventStatusSort(true,false,false,false),
                     new ApplicationIDSort(true,false,false,false),
                     new CreatedUserIDSort(true,false,false,false),
                     new EventTypeIDSort(true,true,false,false),
                     new GroupIDSort(true,false,false,false),
                     new UserIDSort(true,false,false,false)
                  }
                  ;

              List<SortNode> thenbys_add = 
                  new List<SortNode>()
                  {
                     new Application_RefSort(true,false,false),
                     new EventTypeRefSort(true,false,false),
                     new UserGroupRefSort(true,false,false),
                     new User_UserIDSort(true,false,false),
                     new User_CreatedUserIDSort(true,false,false)
                  }
                  ;

              thenbys.AddRange(thenbys_add);
              // Outside the head of the chain the options are marked non-top and the first
              // current-table sort of the previous node is carried over.
              if(!this.IsTopChain)
              {
                  foreach(SortNode sn in thenbys)
                  {
                      sn.IsTopChain = false;
                  }

                  if (this.PrevBy != null)
                  {
                     foreach(SortNode tsn in this.PrevBy.ThenBys)
                     {
                         CurrTableSortBase tb = tsn as CurrTableSortBase;
                        
                         if (tb != null)
                         {
                             thenbys.Add(tb);
                             break;
                         }
                     }
                  }
              }

              // Holds 16 options when this is the top chain or nothing is borrowed, 17 when one is
              // borrowed.
              this._thenBys = thenbys.ToArray();

           }
 
           #endregion

        }
        /// <summary>
        /// Sort node for the ApplicationID column; it is handled as a string key in LINQ and quoted
        /// like the other columns in SQL.
        /// </summary>
        public class ApplicationIDSort : SortNode
        {

           #region Constructors
       
           public ApplicationIDSort()
           {
           }

           /// <summary>
           /// Three-flag constructor: IsBool is not set here.
           /// </summary>
           public ApplicationIDSort(
               bool nullable, bool wrapped, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsItemNamed = isnamed;
           }

           /// <summary>
           /// Constructs an instance of the SortNode
           /// </summary>
           public ApplicationIDSort(
               bool nullable, bool wrapped, bool isbool, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsBool = isbool;
              this.IsItemNamed = isnamed;
           }

           #endregion

           #region SortNode implementation

           public override SortNode CreateNode()
           {
              return new ApplicationIDSort();
           }

           public override string Name
           {
               get { return "ApplicationID"; }
           }

           public override string Property
           {
              get { return "ApplicationID"; }
           }

           /// <summary>
           /// Next is fixed at null here as well.
           /// </summary>
           public override SortNode Next
           {
              get { return null; }
              set { }
           }

           /// <summary>
           /// Orders on ApplicationID and then recurses into CurrThenBy while Suc stays true.
           /// </summary>
           public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
           {
              SortNode next;
              Append(ref Enum, out next, out Suc);
              if (next.CurrThenBy != null && Suc)
              {
                 next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
              }
           }

           public override void Append<T>(ref IEnumerable<T> Enum, 
               out SortNode next, out bool Suc)
           {
              Append<T>(ref Enum, null, out next, out Suc);
           }
           
           /// <summary>
           /// Directional append; when Asc is null the node's Ascending value is used.
           /// </summary>
           public override void Append<T>(ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {          
              Suc = true;
              next = this;
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              // Provider.p can hold a parameter left by an earlier path-aware call; otherwise a
              // new d parameter of type T is used.
              var param = Provider.p??Expression.Parameter(typeof(T),"d");

              // ApplicationID must be a string member for the as cast to succeed; a member of any
              // other type would leave sexpr null.
              Expression<Func<T,string>> sexpr = 
                  Provider.Accessor==null?
                  Expression.Lambda(Expression.PropertyOrField(param,"ApplicationID"), new ParameterExpression[]{param}) as Expression<Func<T,string>>:
                      Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "ApplicationID"), new ParameterExpression[]{param}) as Expression<Func<T,string>>;

              Func<T, string> expr = sexpr.Compile();
              
              // A queryable source keeps the expression tree and an enumerable one uses the
              // compiled delegate; ordered sources get ThenBy so earlier keys still lead.
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Reads ApplicationID from cac with p as the lambda parameter and records p in
           /// Provider.p for later calls.
           /// </summary>
           public override void Append<T>(ParameterExpression p, Expression cac, 
               ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {
              Suc = true;
              next = this;
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              Provider.p = p;
              Expression<Func<T, string>> sexpr = 
                     Expression.Lambda(Expression.PropertyOrField(cac,"ApplicationID"), new ParameterExpression[]{p}) as Expression<Func<T,string>>;
              Func<T, string> expr = sexpr.Compile();
              
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Writes the ApplicationID term into the ORDER BY list, comma-separated from any
           /// earlier terms.
           /// </summary>
           public override void ToSql(
              CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
           {
              string delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
              // PathAppended chooses between schema-and-table qualification and the CurrentPath
              // prefix.
              if (!sqlexpr.PathAppended)
              {
                 sqlexpr.OrderExpr.Append(
                        delim + rspecs.mapSchema("dbo") 
                            + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "ApplicationID" + rspecs._erq
                        + " " + (Ascending?"ASC":"DESC")
                 );
              }
              else
              {
                 sqlexpr.OrderExpr.Append(
                     delim + sqlexpr.CurrentPath + rspecs._elq + "ApplicationID" + rspecs._erq
                     + " " + (Ascending ? "ASC" : "DESC")
                 );
              }
           }

           #endregion

           #region loadOptions

           /// <summary>
           /// Options after an ApplicationID sort: the other eleven column sorts followed by five
           /// reference sorts.
           /// </summary>
           protected override void loadOptions()
           {
              var thenbys = new List<SortNode>()
                  {
                     new IDSort(false,false,false,false),
                     new CreateDateSort(false,false,false,false),
                     new EventDurationSort(false,false,false,false),
                     new StartDateSort(false,false,false,false),
                     new TitleSort(false,false,false,false),
                     new EventStatusSort(true,false,false,false),
                     new SubTitleSort(true,false,false,false),
                     new CreatedUserIDSort(true,false,false,false),
                     new EventTypeIDSort(true,true,false,false),
                     new GroupIDSort(true,false,false,false),
                     new UserIDSort(true,false,false,false)
                  }
                  ;

              List<SortNode> thenbys_add = 
                  new List<SortNode>()
                  {
                     new Application_RefSort(true,false,false),
                     new EventTypeRefSort(true,false,false),
                     new UserGroupRefSort(true,false,false),
                     new User_UserIDSort(true,false,false),
                     new User_CreatedUserIDSort(true,false,false)
                  }
                  ;

              thenbys.AddRange(thenbys_add);
              // For a non-top node, at most one CurrTableSortBase from PrevBy's options is added
              // at the end.
              if(!this.IsTopChain)
              {
                  foreach(SortNode sn in thenbys)
                  {
                      sn.IsTopChain = false;
                  }

                  if (this.PrevBy != null)
                  {
                     foreach(SortNode tsn in this.PrevBy.ThenBys)
                     {
                         CurrTableSortBase tb = tsn as CurrTableSortBase;
                        
                         if (tb != null)
                         {
                             thenbys.Add(tb);
                             break;
                         }
                     }
                  }
              }

              this._thenBys = thenbys.ToArray();

           }
 
           #endregion

        }
        /// <summary>
        /// Sort node for the CreatedUserID column, built the same way as the two nodes above.
        /// </summary>
        public class CreatedUserIDSort : SortNode
        {

           #region Constructors
       
           public CreatedUserIDSort()
           {
           }

           public CreatedUserIDSort(
               bool nullable, bool wrapped, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsItemNamed = isnamed;
           }

           /// <summary>
           /// Constructs an instance of the SortNode
           /// </summary>
           public CreatedUserIDSort(
               bool nullable, bool wrapped, bool isbool, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsBool = isbool;
              this.IsItemNamed = isnamed;
           }

           #endregion

           #region SortNode implementation

           public override SortNode CreateNode()
           {
              return new CreatedUserIDSort();
           }

           public override string Name
           {
               get { return "CreatedUserID"; }
           }

           public override string Property
           {
              get { return "CreatedUserID"; }
           }

           public override SortNode Next
           {
              get { return null; }
              set { }
           }

           /// <summary>
           /// Each call orders once on CreatedUserID; the chain continues only through CurrThenBy,
           /// never through Next.
           /// </summary>
           public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
           {
              SortNode next;
              Append(ref Enum, out next, out Suc);
              if (next.CurrThenBy != null && Suc)
              {
                 next.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
              }
           }

           public override void Append<T>(ref IEnumerable<T> Enum, 
               out SortNode next, out bool Suc)
           {
              Append<T>(ref Enum, null, out next, out Suc);
           }
           
           /// <summary>
           /// If Enum is an ordered query, say one already sorted by StartDate, this adds ThenBy on
           /// CreatedUserID; on an unordered list it starts OrderBy.
           /// </summary>
           public override void Append<T>(ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {          
              Suc = true;
              next = this;
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              var param = Provider.p??Expression.Parameter(typeof(T),"d");

              // The key selector reads CreatedUserID from the parameter or from Provider.Accessor
              // and is cast to a string-keyed lambda.
              Expression<Func<T,string>> sexpr = 
                  Provider.Accessor==null?
                  Expression.Lambda(Expression.PropertyOrField(param,"CreatedUserID"), new ParameterExpression[]{param}) as Expression<Func<T,string>>:
                      Expression.Lambda(Expression.PropertyOrField(Provider.Accessor, "CreatedUserID"), new ParameterExpression[]{param}) as Expression<Func<T,string>>;

              Func<T, string> expr = sexpr.Compile();
              
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Sets the shared Provider.p to p before building the key from cac, so the parameter
           /// stays set after this call returns.
           /// </summary>
           public override void Append<T>(ParameterExpression p, Expression cac, 
               ref IEnumerable<T> Enum,
               bool? Asc, out SortNode next, out bool Suc)
           {
              Suc = true;
              next = this;
              bool asc = Asc.HasValue ? Asc.Value : this.Ascending;

              Provider.p = p;
              Expression<Func<T, string>> sexpr = 
                     Expression.Lambda(Expression.PropertyOrField(cac,"CreatedUserID"), new ParameterExpression[]{p}) as Expression<Func<T,string>>;
              Func<T, string> expr = sexpr.Compile();
              
              if (Enum is IOrderedQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedQueryable<T>).ThenBy(sexpr);
                 else
                    Enum = (Enum as IOrderedQueryable<T>).ThenByDescending(sexpr);
              }
              else if (Enum is IQueryable<T>)
              {
                 if (asc)
                    Enum = (Enum as IQueryable<T>).OrderBy(sexpr);
                 else
                    Enum = (Enum as IQueryable<T>).OrderByDescending(sexpr);
              }
              else if (Enum is IOrderedEnumerable<T>)
              {
                 if (asc)
                    Enum = (Enum as IOrderedEnumerable<T>).ThenBy(expr);
                 else
                    Enum = (Enum as IOrderedEnumerable<T>).ThenByDescending(expr);
              }
              else
              {
                 if (asc)
                    Enum = Enum.OrderBy(expr);
                 else
                    Enum = Enum.OrderByDescending(expr);
              }
           }

           /// <summary>
           /// Appends the CreatedUserID column with ASC or DESC as Ascending says, regardless of
           /// any direction passed to Append.
           /// </summary>
           public override void ToSql(
              CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
           {
              string delim = sqlexpr.OrderExpr.Length > 0 ? ", " : "";
              if (!sqlexpr.PathAppended)
              {
                 sqlexpr.OrderExpr.Append(
                        delim + rspecs.mapSchema("dbo") 
                            + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "CreatedUserID" + rspecs._erq
                        + " " + (Ascending?"ASC":"DESC")
                 );
              }
              else
              {
                 sqlexpr.OrderExpr.Append(
                     delim + sqlexpr.CurrentPath + rspecs._elq + "CreatedUserID" + rspecs._erq
                     + " " + (Ascending ? "ASC" : "DESC")
                 );
              }
           }

           #endregion

           #region loadOptions

           /// <summary>
           /// Options after a CreatedUserID sort, leaving out CreatedUserIDSort itself while still
           /// listing User_CreatedUserIDSort among the reference sorts.
           /// </summary>
           protected override void loadOptions()
           {
              var thenbys = new List<SortNode>()
                  {
                     new IDSort(false,false,false,false),
                     new CreateDateSort(false,false,false,false),
                     new EventDurationSort(false,false,false,false),
                     new StartDateSort(false,false,false,false),
                     new TitleSort(false,false,false,false),
                     new EventStatusSort(true,false,false,false),
                     new SubTitleSort(true,false,false,false),
                     new ApplicationIDSort(true,false,false,false),
                     new EventTypeIDSort(true,true,false,false),
                     new GroupIDSort(true,false,false,false),
                     new UserIDSort(true,false,false,false)
                  }
                  ;

              List<SortNode> thenbys_add = 
                  new List<SortNode>()
                  {
                     new Application_RefSort(true,false,false),
                     new EventTypeRefSort(true,false,false),
                     new UserGroupRefSort(true,false,false),
                     new User_UserIDSort(true,false,false),
                     new User_CreatedUserIDSort(true,false,false)
                  }
                  ;

              thenbys.AddRange(thenbys_add);
              // Non-top nodes push the non-top state onto every option before any borrowed node is
              // added, so the borrowed node is not changed by this loop.
              if(!this.IsTopChain)
              {
                  foreach(SortNode sn in thenbys)
                  {
                      sn.IsTopChain = false;
                  }

                  if (this.PrevBy != null)
                  {
                     foreach(SortNode tsn in this.PrevBy.ThenBys)
                     {
                         CurrTableSortBase tb = tsn as CurrTableSortBase;
                        
                         if (tb != null)
                         {
                             thenbys.Add(tb);
                             break;
                         }
                     }
                  }
              }

              // Replaces any earlier _thenBys array each time loadOptions runs.
              this._thenBys = thenbys.ToArray();

           }
 
           #endregion

        }
        public partial class EventTypeIDSort : SortNode
        {

           #region Constructors
       
           /// <summary>
           /// Parameterless form for an EventTypeID sort with default flags.
           /// </summary>
           public EventTypeIDSort()
           {
           }

           /// <summary>
           /// Three-flag form; the option lists above use the four-flag EventTypeIDSort constructor
           /// with wrapped set to true instead.
           /// </summary>
           public EventTypeIDSort(
               bool nullable, bool wrapped, bool isnamed)
           {
              this.IsNullable = nullable;
              this.IsNullWrapped = wrapped;
              this.IsItemNamed = isnamed;
           }

           #endregion
        }
    }
}
