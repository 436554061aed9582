/*
 * Defines sort nodes that order EventCalendar records by the EventTypeID, GroupID and UserID
 * columns, plus the first members of a node for the Application reference. Each column node can
 * sort a LINQ sequence and can also write SQL ORDER BY text. On the LINQ side, UpdateQuery applies
 * the node's own key through Append and then passes the sequence on to CurrThenBy, so a chain of
 * nodes becomes one primary key followed by ThenBy keys. Append builds a member-access lambda from
 * the shared Provider parameter and accessor, and the expression-based overload stores its
 * parameter in Provider.p for later calls to reuse. ToSql appends a quoted, qualified column with
 * its direction to the shared OrderExpr buffer, and loadOptions fills _thenBys with the nodes that
 * may follow the current one.
 */
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract partial class EventCalendarRepoBase : IJointSet
	{
		public partial class EventTypeIDSort : SortNode
		{
			/// <summary>
			/// Sets the flags inherited from SortNode; the GroupID and UserID option lists create
			/// this node with nullable and wrapped both set to true.
			/// </summary>
			public EventTypeIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			/// <summary>
			/// Returns a new node of this type with default flags rather than a copy of this node's
			/// flags.
			/// </summary>
			public override SortNode CreateNode() { return new EventTypeIDSort(); }
			public override string Name { get { return "EventTypeID"; } }
			public override string Property { get { return "EventTypeID"; } }
			/// <summary>
			/// Column sorts end here: Next always reads null and any assignment is ignored, so
			/// UpdateQuery continues the chain through CurrThenBy instead.
			/// </summary>
			public override SortNode Next { get { return null; } set { } }          
			/// <summary>
			/// Applies this key and then recurses into CurrThenBy. For example, sorting a List by
			/// GroupID then UserID gives OrderBy(GroupID) here, after which the UserID node sees an
			/// IOrderedEnumerable and calls ThenBy. The recursion stops when Suc is false or no
			/// further node is set.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{       
			    SortNode current;
			    Append(ref Enum, out current, out Suc);
			    if (current.CurrThenBy!= null && Suc)
			        current.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			/// <summary>
			/// Passes a null direction, so the node's own Ascending property decides the order.
			/// </summary>
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{                       
			    Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode last, out bool Suc)
			{
			    // Suc is always true here, and the node itself is reported back as the last node
			    // appended.
			    Suc = true;
			    last = this;
			    // An explicit Asc argument overrides the stored Ascending flag.
			    var ascd = Asc != null ? (bool)Asc : Ascending;
			
			    System.Linq.Expressions.ParameterExpression _x;
			
			    System.Linq.Expressions.Expression<System.Func<T, int?>> lambda;
			
			    // Reuses the parameter that the expression-based Append overload left in
			    // Provider.p, so every key in a chain refers to the same lambda parameter;
			    // otherwise a new parameter named d of type T is created.
			    if (Provider.p == null)
			        _x = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
			    else
			        _x = Provider.p;
			
			    // Without an accessor the column is read directly from the element. With one, it
			    // is read from the accessor expression, so the column can be reached through
			    // another object while the lambda still takes a T.
			    if (Provider.Accessor == null)
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(_x, "EventTypeID");
			        // The as cast yields a typed lambda only when the member resolves to int?,
			        // matching the declared Func<T, int?>.
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, int?>>;
			    }
			    else
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "EventTypeID");
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, int?>>;
			    }
			
			    // The compiled delegate is used by the in-memory branches below; the queryable
			    // branches pass the expression tree itself so the query provider can translate it.
			    System.Func<T, int?> liner = lambda.Compile();
			
			    // IOrderedQueryable derives from IQueryable, and IOrderedEnumerable from
			    // IEnumerable, so the ordered cases must be tested first. An already ordered
			    // source gets ThenBy, which keeps the earlier keys primary.
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        // An unordered queryable starts a new ordering with this column as the primary
			        // key.
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        // An in-memory sequence already sorted by an earlier node gets this column as
			        // a secondary key, using the compiled delegate.
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        // Any other sequence, including a plain list receiving its first key, gets
			        // OrderBy, which returns an IOrderedEnumerable for the next node in the chain.
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }
			}
			/// <summary>
			/// Used when the caller supplies both the lambda parameter and the expression cac
			/// through which the column is read. It builds the key as cac.EventTypeID over p and
			/// applies the same four-way OrderBy or ThenBy choice.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
			    next = this;
			
			    var ascd = Asc != null ? ((bool)Asc) : Ascending;
			    // Stores p in the shared Provider so that later calls to the other Append
			    // overloads build their lambdas over this same parameter.
			    Provider.p = p;
			
			    var Lambda = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "EventTypeID"), p);
			    System.Linq.Expressions.Expression<System.Func<T, int?>> lambda = Lambda as System.Linq.Expressions.Expression<System.Func<T, int?>>;
			    System.Func<T, int?> liner = lambda.Compile();
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }       
			}
			/// <summary>
			/// Writes this column into the SQL ORDER BY list using only the stored Ascending flag,
			/// not a per-call direction.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{	
			    // A separator is needed only when an earlier node has already written a key. For
			    // example, with delimiters [ and ], a second descending key appends ", " followed
			    // by the mapped dbo schema and [EventCalendar].[EventTypeID] DESC.
			    string comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			    // With no path appended, the column is qualified by the mapped schema and the
			    // EventCalendar table; once a path has been appended, CurrentPath is the qualifier
			    // instead.
			    if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "EventTypeID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			        else
			        sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "EventTypeID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Builds _thenBys, the nodes offered after this one: every other EventCalendar column
			/// sort, with this column left out, followed by the reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
			    var ulist = new System.Collections.Generic.List<SortNode>(
			        new SortNode[]
			        {
			            new IDSort(false,false,false,false),
			            new CreateDateSort(false,false,false,false),
			            new EventDurationSort(false,false,false,false),
			            new StartDateSort(false,false,false,false),
			            new TitleSort(false,false,false,false),
			            new EventStatusSort(true,false,false,false),
			            new SubTitleSort(true,false,false,false),
			            new ApplicationIDSort(true,false,false,false),
			            new CreatedUserIDSort(true,false,false,false),
			            new GroupIDSort(true,false,false,false),
			            new UserIDSort(true,false,false,false)
			        });             
			    // Reference sorts are added after the column sorts, so in _thenBys they always
			    // come after the columns.
			    ulist.AddRange(
			        new SortNode[]
			        {
			            new Application_RefSort(true,false,false),
			            new EventTypeRefSort(true,false,false),
			            new UserGroupRefSort(true,false,false),
			            new User_UserIDSort(true,false,false),
			            new User_CreatedUserIDSort(true,false,false)
			        });
			    // Outside the top chain, every offered node is marked as not top chain, and one
			    // CurrTableSortBase from the previous node's options is carried over.
			    if (!IsTopChain)
			    {
			        foreach (var n in ulist)
			        {
			            SortNode nd = n as SortNode;
			            nd.IsTopChain = false;
			        }
			        // When PrevBy is null, nothing is carried over and the list holds only the
			        // nodes built above.
			        if (PrevBy != null)
			        foreach (var n in PrevBy.ThenBys)
			        {
			            SortNode nd = n as SortNode;
			            if (nd is CurrTableSortBase)
			            {
			                ulist.Add(nd);
			                // Stops at the first match, so at most one node is carried over from
			                // PrevBy.
			                break;
			            }
			        }
			    }
			    // Replaces the options array on each call instead of adding to it.
			    _thenBys = ulist.ToArray();
			}
		}
		/// <summary>
		/// Sorts EventCalendar rows by the string GroupID column, following the same Append,
		/// UpdateQuery, ToSql and loadOptions steps as the EventTypeID node and differing only in
		/// key type and column name.
		/// </summary>
		public class GroupIDSort : SortNode
		{
			public GroupIDSort() { }
			/// <summary>
			/// The three-flag constructor leaves IsBool at its default.
			/// </summary>
			public GroupIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public GroupIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			public override SortNode CreateNode() { return new GroupIDSort(); }
			public override string Name { get { return "GroupID"; } }
			public override string Property { get { return "GroupID"; } }
			public override SortNode Next { get { return null; } set { } }          
			/// <summary>
			/// Because Append always reports this node as current, CurrThenBy is read from this
			/// node once its own key has been applied.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{       
			    SortNode current;
			    Append(ref Enum, out current, out Suc);
			    if (current.CurrThenBy!= null && Suc)
			        current.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{                       
			    // Delegates with a null direction, so the stored Ascending flag applies.
			    Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode last, out bool Suc)
			{
			    Suc = true;
			    last = this;
			    var ascd = Asc != null ? (bool)Asc : Ascending;
			
			    System.Linq.Expressions.ParameterExpression _x;
			
			    // The key type is string, so the built lambda must resolve to a string member for
			    // the typed cast to succeed.
			    System.Linq.Expressions.Expression<System.Func<T, string>> lambda;
			
			    // Shares the parameter from Provider.p when one is set; otherwise the lambda gets
			    // its own parameter named d.
			    if (Provider.p == null)
			        _x = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
			    else
			        _x = Provider.p;
			
			    if (Provider.Accessor == null)
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(_x, "GroupID");
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    }
			    else
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "GroupID");
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    }
			
			    System.Func<T, string> liner = lambda.Compile();
			
			    // Ordered sources take ThenBy and unordered ones take OrderBy, with the ordered
			    // interfaces tested before their base interfaces.
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }
			}
			/// <summary>
			/// Expression-based variant for GroupID. Provider.p is overwritten on every call, so
			/// the most recent call decides the parameter that later Append calls share.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
			    next = this;
			
			    var ascd = Asc != null ? ((bool)Asc) : Ascending;
			    Provider.p = p;
			
			    var Lambda = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "GroupID"), p);
			    System.Linq.Expressions.Expression<System.Func<T, string>> lambda = Lambda as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    System.Func<T, string> liner = lambda.Compile();
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }       
			}
			/// <summary>
			/// ORDER BY output for GroupID; the direction text is ASC when Ascending is true and
			/// DESC otherwise.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{	
			    string comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			    if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "GroupID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			        else
			        sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "GroupID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Offers the same nodes as the EventTypeID list, but with EventTypeIDSort in place of
			/// GroupIDSort; EventTypeIDSort is created with wrapped set to true, while the other
			/// nullable columns use false.
			/// </summary>
			protected override void loadOptions()
			{
			    var ulist = new System.Collections.Generic.List<SortNode>(
			        new SortNode[]
			        {
			            new IDSort(false,false,false,false),
			            new CreateDateSort(false,false,false,false),
			            new EventDurationSort(false,false,false,false),
			            new StartDateSort(false,false,false,false),
			            new TitleSort(false,false,false,false),
			            new EventStatusSort(true,false,false,false),
			            new SubTitleSort(true,false,false,false),
			            new ApplicationIDSort(true,false,false,false),
			            new CreatedUserIDSort(true,false,false,false),
			            new EventTypeIDSort(true,true,false,false),
			            new UserIDSort(true,false,false,false)
			        });             
			    ulist.AddRange(
			        new SortNode[]
			        {
			            new Application_RefSort(true,false,false),
			            new EventTypeRefSort(true,false,false),
			            new UserGroupRefSort(true,false,false),
			            new User_UserIDSort(true,false,false),
			            new User_CreatedUserIDSort(true,false,false)
			        });
			    if (!IsTopChain)
			    {
			        foreach (var n in ulist)
			        {
			            SortNode nd = n as SortNode;
			            nd.IsTopChain = false;
			        }
			        // When PrevBy is null, the carry-over step is skipped.
			        if (PrevBy != null)
			        foreach (var n in PrevBy.ThenBys)
			        {
			            SortNode nd = n as SortNode;
			            if (nd is CurrTableSortBase)
			            {
			                ulist.Add(nd);
			                break;
			            }
			        }
			    }
			    _thenBys = ulist.ToArray();
			}
		}
		/// <summary>
		/// Sorts EventCalendar rows by the string UserID column, mirroring GroupIDSort step for
		/// step.
		/// </summary>
		public class UserIDSort : SortNode
		{
			public UserIDSort() { }
			public UserIDSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsItemNamed = isnamed;
			}
			public UserIDSort(bool nullable, bool wrapped, bool isbool, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsBool = isbool;
				IsItemNamed = isnamed;
			}
			public override SortNode CreateNode() { return new UserIDSort(); }
			public override string Name { get { return "UserID"; } }
			public override string Property { get { return "UserID"; } }
			public override SortNode Next { get { return null; } set { } }          
			/// <summary>
			/// Applies the UserID key, then hands the sequence to CurrThenBy only if this step
			/// reported success.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{       
			    SortNode current;
			    Append(ref Enum, out current, out Suc);
			    if (current.CurrThenBy!= null && Suc)
			        current.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{                       
			    Append(ref Enum, null, out next, out Suc);
			}
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode last, out bool Suc)
			{
			    Suc = true;
			    last = this;
			    // A non-null Asc takes precedence over the node's Ascending property.
			    var ascd = Asc != null ? (bool)Asc : Ascending;
			
			    System.Linq.Expressions.ParameterExpression _x;
			
			    System.Linq.Expressions.Expression<System.Func<T, string>> lambda;
			
			    if (Provider.p == null)
			        _x = System.Linq.Expressions.Expression.Parameter(typeof(T), "d");
			    else
			        _x = Provider.p;
			
			    // Reads UserID from the accessor expression when Provider supplies one, and
			    // otherwise straight from the lambda parameter.
			    if (Provider.Accessor == null)
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(_x, "UserID");
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    }
			    else
			    {
			        var _inner_a = System.Linq.Expressions.Expression.PropertyOrField(Provider.Accessor, "UserID");
			        lambda = System.Linq.Expressions.Expression.Lambda(_inner_a, _x) as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    }
			
			    System.Func<T, string> liner = lambda.Compile();
			
			    // Keeps any ordering already present by choosing ThenBy for ordered sources;
			    // unordered ones get a fresh OrderBy.
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }
			}
			/// <summary>
			/// Builds the key as cac.UserID over the given parameter and records that parameter in
			/// Provider.p for later calls.
			/// </summary>
			public override void Append<T>(System.Linq.Expressions.ParameterExpression p, System.Linq.Expressions.Expression cac, ref System.Collections.Generic.IEnumerable<T> Enum, System.Nullable<bool> Asc, out SortNode next, out bool Suc)
			{
			    Suc = true;
			    next = this;
			
			    var ascd = Asc != null ? ((bool)Asc) : Ascending;
			    Provider.p = p;
			
			    var Lambda = System.Linq.Expressions.Expression.Lambda(System.Linq.Expressions.Expression.PropertyOrField(cac, "UserID"), p);
			    System.Linq.Expressions.Expression<System.Func<T, string>> lambda = Lambda as System.Linq.Expressions.Expression<System.Func<T, string>>;
			    System.Func<T, string> liner = lambda.Compile();
			    if (Enum is System.Linq.IOrderedQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IOrderedQueryable<T>).ThenByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IQueryable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderBy(lambda);
			        else
			            Enum = (Enum as System.Linq.IQueryable<T>).OrderByDescending(lambda);
			    }
			    else if (Enum is System.Linq.IOrderedEnumerable<T>)
			    {
			        if (ascd)
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenBy(liner);
			        else
			            Enum = (Enum as System.Linq.IOrderedEnumerable<T>).ThenByDescending(liner);
			    }
			    else
			    {
			        if (ascd)
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderBy(liner);
			        else
			            Enum = (Enum as System.Collections.Generic.IEnumerable<T>).OrderByDescending(liner);
			    }       
			}
			/// <summary>
			/// Qualifies UserID either with the mapped schema and EventCalendar table or with the
			/// current path, then adds ASC or DESC.
			/// </summary>
			public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
			{	
			    string comma = (sqlexpr.OrderExpr.Length > 0) ? ", " : "";
			    if (!sqlexpr.PathAppended)
			        sqlexpr.OrderExpr.Append(comma + rspecs.mapSchema("dbo") + rspecs._elq + "EventCalendar" + rspecs._erq + "." + rspecs._elq + "UserID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			        else
			        sqlexpr.OrderExpr.Append(comma + sqlexpr.CurrentPath + rspecs._elq + "UserID" + rspecs._erq + " " + ((Ascending) ? "ASC" : "DESC"));
			}
			/// <summary>
			/// Offers every other column sort, GroupIDSort included, so a UserID key can be
			/// followed by GroupID or any of the reference sorts.
			/// </summary>
			protected override void loadOptions()
			{
			    var ulist = new System.Collections.Generic.List<SortNode>(
			        new SortNode[]
			        {
			            new IDSort(false,false,false,false),
			            new CreateDateSort(false,false,false,false),
			            new EventDurationSort(false,false,false,false),
			            new StartDateSort(false,false,false,false),
			            new TitleSort(false,false,false,false),
			            new EventStatusSort(true,false,false,false),
			            new SubTitleSort(true,false,false,false),
			            new ApplicationIDSort(true,false,false,false),
			            new CreatedUserIDSort(true,false,false,false),
			            new EventTypeIDSort(true,true,false,false),
			            new GroupIDSort(true,false,false,false)
			        });             
			    ulist.AddRange(
			        new SortNode[]
			        {
			            new Application_RefSort(true,false,false),
			            new EventTypeRefSort(true,false,false),
			            new UserGroupRefSort(true,false,false),
			            new User_UserIDSort(true,false,false),
			            new User_CreatedUserIDSort(true,false,false)
			        });
			    // Only nodes outside the top chain adjust the flags of the offered nodes and carry
			    // one over from PrevBy.
			    if (!IsTopChain)
			    {
			        foreach (var n in ulist)
			        {
			            SortNode nd = n as SortNode;
			            nd.IsTopChain = false;
			        }
			        if (PrevBy != null)
			        foreach (var n in PrevBy.ThenBys)
			        {
			            SortNode nd = n as SortNode;
			            if (nd is CurrTableSortBase)
			            {
			                ulist.Add(nd);
			                break;
			            }
			        }
			    }
			    _thenBys = ulist.ToArray();
			}
		}
		public partial class Application_RefSort : SortNode
		{
			/// <summary>
			/// Holds the node that follows this reference sort and is exposed through Next, unlike
			/// the column sorts, whose Next is fixed at null.
			/// </summary>
			private SortNode _next = null;
			/// <summary>
			/// Repository object held by this sort; CreateCopy assigns it to the copy so both refer
			/// to the same object.
			/// </summary>
			protected Application_RepoBase set = null;

			/// <summary>
			/// Both constructors mark a reference sort as entity access and not top chain.
			/// </summary>
			public Application_RefSort()
			{
				IsEntityAccess = true; IsTopChain = false;
			}
			public Application_RefSort(bool nullable, bool wrapped, bool isnamed)
			{
				IsNullable = nullable;
				IsNullWrapped = wrapped;
				IsEntityAccess = true;
				IsItemNamed = isnamed; IsTopChain = false;
			}
			public override SortNode CreateNode() { return new Application_RefSort(); }
			/// <summary>
			/// Copies through the base implementation, then sets the copy's set field to this
			/// node's value.
			/// </summary>
			public override SortNode CreateCopy()
			{
			    SortNode inst = base.CreateCopy();
			    (inst as Application_RefSort).set = set;
			    return inst;
			}
			public override string Name  { get { return "Application_Ref"; } }
			public override string Property { get { return "Application_Ref"; } }
			public override SortNode Next { get { return _next; } set { _next = value; } }          
			/// <summary>
			/// Unlike the column nodes, checks current for null before reading CurrThenBy, so a
			/// null node from Append ends the chain instead of being dereferenced.
			/// </summary>
			public override void UpdateQuery<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out bool Suc)
			{       
			    SortNode current;
			    Append(ref Enum, out current, out Suc);
			    if (current!=null && current.CurrThenBy!= null && Suc)
			        current.CurrThenBy.UpdateQuery(ref Enum, out Suc);
			}
			/// <summary>
			/// Delegates to the three-argument Append with a null direction.
			/// </summary>
			public override void Append<T>(ref System.Collections.Generic.IEnumerable<T> Enum, out SortNode next, out bool Suc)
			{                       
			    Append(ref Enum, null, out next, out Suc);
			}
		}
	}
}
