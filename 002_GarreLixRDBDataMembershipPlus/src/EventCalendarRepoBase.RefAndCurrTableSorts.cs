/*
 * Builds the ordering chain for EventCalendar queries, where a sort can follow a foreign-key
 * reference into a related table. Each reference node (Application_Ref, EventTypeRef,
 * UserGroupRef, User_UserID, User_CreatedUserID) never sorts by itself. On the LINQ side, Append
 * extends a member-access path and hands it to the Next node. On the SQL side, ToSql finds or adds
 * the matching join in a shared SetRefTree and points the query path at it. loadOptions offers the
 * related table's own sort options as the next step, and CurrTableSort resets both the path and
 * the join cursor back to the EventCalendar table itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Caching;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace GarreLix.RDB.Data.MembershipPlus
{
  public abstract partial class EventCalendarRepoBase : IJointSet
  {

  #region fields
    public partial class Application_RefSort : SortNode
    {
      /// <summary>
      /// Adds nothing to Enum itself; it only builds the navigation expression and lets Next do the
      /// real ordering. When Next is null, Enum is untouched, Suc stays true and next stays null.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Expression p0;
          // Reuses the lambda parameter an earlier node stored in Provider so the whole chain
          // shares one parameter; only the first node in a chain creates a new one, named "d", of
          // the element type T.
          ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
          // With no accessor yet the path starts at the row, giving d.Application_Ref; if an
          // earlier node left d.X in Accessor, the result is d.X.Application_Ref.
          if (Provider.Accessor == null)
          {
            p0 = Expression.PropertyOrField(d, "Application_Ref");
          }
          else
          {
            p0 = Expression.PropertyOrField(Provider.Accessor, "Application_Ref");
          }
          // Next reads its starting parameter and accessor from its Provider, so both must be set
          // before the call.
          Next.Provider.p = d;
          Next.Provider.Accessor = p0;
          Next.Append<T>(d, p0, ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// Overload used when this node sits inside a chain: p is the shared parameter and cac the
      /// path built so far, which this node records and then lengthens by one member.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Provider.p = p;
          Provider.Accessor = cac;
          // Only the local cac is replaced; Provider.Accessor keeps the path as it was before this
          // step.
          cac = Expression.PropertyOrField(cac, "Application_Ref");
          Next.Provider.p = p;
          Next.Provider.Accessor = cac;
          Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Registers the join this reference needs in the shared join tree and moves the tree's
      /// cursor onto it, so later nodes nest under it. Repeated calls over the same path reuse one
      /// join entry instead of adding another.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        SetRefInfo currRef = null;
        // A null CurrentRef means the chain starts at the EventCalendar table, so the join is
        // looked up among the roots; otherwise it is looked up among the children of the current
        // join.
        if (joins.CurrentRef == null)
        {
          // SingleOrDefault throws if two roots carry the same MemberRef; this method only adds an
          // entry when none is found.
          currRef = joins.RefRoots.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
          if (currRef == null)
          {
            // Joins Applications.ID to EventCalendar.ApplicationID, with both schemas passed
            // through rspecs.mapSchema so the "dbo" name can be remapped.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Applications", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "ApplicationID" }, MemberRef = "Application_Ref" };
            joins.RefRoots.Add(currRef);
          }
        }
        else
        {
          currRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "Application_Ref").SingleOrDefault();
          if (currRef == null)
          {
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Applications", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "ApplicationID" }, MemberRef = "Application_Ref" };
            joins.CurrentRef.ChildRefs.Add(currRef);
            // The back link lets the join's path be built from its ancestors by GetRefPath.
            currRef.ParentRef = joins.CurrentRef;
          }
        }
        // Later nodes in the chain look up their joins under this one.
        joins.CurrentRef = currRef;
        // Column names appended by later nodes are prefixed with this join's path, built with "_"
        // between steps and ending in a dot.
        sqlexpr.CurrentPath = currRef.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
      }
      protected override void loadOptions()
      {
        // The choices that may follow this reference are the related table's sort options; each
        // one is marked as not starting a chain, because here it continues a path.
        List<SortToken> lSO = Application_RepoBase.GetSortOptions(true);
        List<SortNode> nextSortNodes = new List<SortNode>();
        foreach (SortToken t in lSO)
        {
          nextSortNodes.Add(t.Node);
          t.Node.IsTopChain = false;
        }
        _thenBys = nextSortNodes.ToArray();
      }// loadOptions
    }// Application_RefSort


    /// <summary>
    /// Sort step that navigates from an EventCalendar row to its EventTypes row through the
    /// EventTypeRef member and lets Next order by a column of that row.
    /// </summary>
    public class EventTypeRefSort : SortNode
    {
      /// <summary>
      /// Backing store for Next; a null value makes both Append overloads do nothing.
      /// </summary>
      private SortNode _next = null;
      /// <summary>
      /// Reference to the related repository type; CreateCopy carries it over to each copy.
      /// </summary>
      protected EventTypeRepoBase set = null;

      /// <summary>
      /// Marked as entity access and as not the top of a chain, since it is always reached from an
      /// outer sort.
      /// </summary>
      public EventTypeRefSort() : base()
      {
        IsEntityAccess = true;
        IsTopChain = false;
      }
      /// <summary>
      /// Same as the default constructor, but also sets the flags for nullability, null wrapping
      /// and named items.
      /// </summary>
      public EventTypeRefSort(bool nullable, bool wrapped, bool isnamed) : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsEntityAccess = true;
        IsItemNamed = isnamed;
        IsTopChain = false;
      }
      /// <summary>
      /// Returns a fresh node of this exact type, with default flags.
      /// </summary>
      public override SortNode CreateNode()
      {
        return new EventTypeRefSort();
      }
      /// <summary>
      /// Copies the set field onto the copy, since it is declared in this class; the cast relies on
      /// base.CreateCopy returning an EventTypeRefSort.
      /// </summary>
      public override SortNode CreateCopy()
      {
        SortNode c = base.CreateCopy();
        (c as EventTypeRefSort).set = set;
        return c;
      }
      /// <summary>
      /// Name and Property both equal the member name used in the expressions and as MemberRef in
      /// ToSql.
      /// </summary>
      public override string Name
      {
        get
        {
          return "EventTypeRef";
        }
      }
      public override string Property
      {
        get
        {
          return "EventTypeRef";
        }
      }
      public override SortNode Next
      {
        get
        {
          return _next;
        }
        set
        {
          _next = value;
        }
      }
      /// <summary>
      /// Applies this step, then, if the chain returned a node with a chosen then-by and nothing
      /// failed, applies that secondary ordering the same way, one level at a time.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode retNode;
        this.Append<T>(ref Enum, out retNode, out Suc);
        // A failed step (Suc false) stops the chain, so no secondary ordering is stacked on a
        // failed primary one.
        if (((retNode != null) && (retNode.CurrThenBy != null)) && Suc)
          retNode.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
      }
      /// <summary>
      /// Forwards with a null Asc, leaving the direction to the nodes further down.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append<T>(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Same path building as in Application_RefSort, one member further via EventTypeRef; for a
      /// chain that starts here the result is d.EventTypeRef.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Expression p0;
          ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
          if (Provider.Accessor == null)
          {
            p0 = Expression.PropertyOrField(d, "EventTypeRef");
          }
          else
          {
            p0 = Expression.PropertyOrField(Provider.Accessor, "EventTypeRef");
          }
          Next.Provider.p = d;
          Next.Provider.Accessor = p0;
          Next.Append<T>(d, p0, ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// Stores the incoming p and cac as this node's own context, then passes cac.EventTypeRef on
      /// to Next.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Provider.p = p;
          Provider.Accessor = cac;
          cac = Expression.PropertyOrField(cac, "EventTypeRef");
          Next.Provider.p = p;
          Next.Provider.Accessor = cac;
          Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Find-or-add of the EventTypeRef join, first among the roots and then under the current
      /// join, after which the cursor moves onto it.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        SetRefInfo currRef = null;
        if (joins.CurrentRef == null)
        {
          currRef = joins.RefRoots.Where(d => d.MemberRef == "EventTypeRef").SingleOrDefault();
          if (currRef == null)
          {
            // Joins EventTypes.ID to EventCalendar.EventTypeID.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventTypes", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "EventTypeID" }, MemberRef = "EventTypeRef" };
            joins.RefRoots.Add(currRef);
          }
        }
        else
        {
          currRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "EventTypeRef").SingleOrDefault();
          if (currRef == null)
          {
            // Same join definition as the root case, added as a child of the current join and
            // linked back to it.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "EventTypes", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "EventTypeID" }, MemberRef = "EventTypeRef" };
            joins.CurrentRef.ChildRefs.Add(currRef);
            currRef.ParentRef = joins.CurrentRef;
          }
        }
        joins.CurrentRef = currRef;
        // Later column names are written relative to this join's path.
        sqlexpr.CurrentPath = currRef.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
      }
      /// <summary>
      /// Follow-on choices come from the event-type repository's own sort options.
      /// </summary>
      protected override void loadOptions()
      {
        List<SortToken> lSO = EventTypeRepoBase.GetSortOptions(true);
        List<SortNode> nextSortNodes = new List<SortNode>();
        foreach (SortToken t in lSO)
        {
          nextSortNodes.Add(t.Node);
          t.Node.IsTopChain = false;
        }
        _thenBys = nextSortNodes.ToArray();
      }// loadOptions
    }// EventTypeRefSort


    /// <summary>
    /// Sort step that navigates from an EventCalendar row to its UserGroups row through the
    /// UserGroupRef member.
    /// </summary>
    public class UserGroupRefSort : SortNode
    {
      private SortNode _next = null;
      protected UserGroupRepoBase set = null;

      /// <summary>
      /// Flags match the other reference nodes: entity access, never the top of a chain.
      /// </summary>
      public UserGroupRefSort() : base()
      {
        IsEntityAccess = true;
        IsTopChain = false;
      }
      public UserGroupRefSort(bool nullable, bool wrapped, bool isnamed) : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsEntityAccess = true;
        IsItemNamed = isnamed;
        IsTopChain = false;
      }
      public override SortNode CreateNode()
      {
        return new UserGroupRefSort();
      }
      /// <summary>
      /// Carries the repository reference over to the copy made by the base class.
      /// </summary>
      public override SortNode CreateCopy()
      {
        SortNode c = base.CreateCopy();
        (c as UserGroupRefSort).set = set;
        return c;
      }
      public override string Name
      {
        get
        {
          return "UserGroupRef";
        }
      }
      public override string Property
      {
        get
        {
          return "UserGroupRef";
        }
      }
      public override SortNode Next
      {
        get
        {
          return _next;
        }
        set
        {
          _next = value;
        }
      }
      /// <summary>
      /// Primary step plus any chosen secondary ordering, as in EventTypeRefSort.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode retNode;
        this.Append<T>(ref Enum, out retNode, out Suc);
        if (((retNode != null) && (retNode.CurrThenBy != null)) && Suc)
          retNode.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append<T>(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Builds d.UserGroupRef (or Accessor.UserGroupRef) and gives it to Next; without a Next
      /// nothing happens and Suc is true.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Expression p0;
          ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
          if (Provider.Accessor == null)
          {
            p0 = Expression.PropertyOrField(d, "UserGroupRef");
          }
          else
          {
            p0 = Expression.PropertyOrField(Provider.Accessor, "UserGroupRef");
          }
          Next.Provider.p = d;
          Next.Provider.Accessor = p0;
          Next.Append<T>(d, p0, ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// Records the incoming context, then lengthens the path by UserGroupRef for Next.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Provider.p = p;
          Provider.Accessor = cac;
          cac = Expression.PropertyOrField(cac, "UserGroupRef");
          Next.Provider.p = p;
          Next.Provider.Accessor = cac;
          Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Adds or reuses the UserGroupRef join at the cursor's level, then moves the cursor onto it.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        SetRefInfo currRef = null;
        if (joins.CurrentRef == null)
        {
          currRef = joins.RefRoots.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();
          if (currRef == null)
          {
            // The foreign key on EventCalendar here is GroupID, matched against UserGroups.ID.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "GroupID" }, MemberRef = "UserGroupRef" };
            joins.RefRoots.Add(currRef);
          }
        }
        else
        {
          currRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "UserGroupRef").SingleOrDefault();
          if (currRef == null)
          {
            // The child copy of the same join, linked to the current join as its parent.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "UserGroups", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "GroupID" }, MemberRef = "UserGroupRef" };
            joins.CurrentRef.ChildRefs.Add(currRef);
            currRef.ParentRef = joins.CurrentRef;
          }
        }
        joins.CurrentRef = currRef;
        sqlexpr.CurrentPath = currRef.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
      }
      protected override void loadOptions()
      {
        // Follow-on choices are the user-group repository's sort options.
        List<SortToken> lSO = UserGroupRepoBase.GetSortOptions(true);
        List<SortNode> nextSortNodes = new List<SortNode>();
        foreach (SortToken t in lSO)
        {
          nextSortNodes.Add(t.Node);
          t.Node.IsTopChain = false;
        }
        _thenBys = nextSortNodes.ToArray();
      }// loadOptions
    }// UserGroupRefSort


    /// <summary>
    /// Sort step that navigates through User_UserID to the Users row referenced by
    /// EventCalendar.UserID.
    /// </summary>
    public class User_UserIDSort : SortNode
    {
      private SortNode _next = null;
      protected UserRepoBase set = null;

      public User_UserIDSort() : base()
      {
        IsEntityAccess = true;
        IsTopChain = false;
      }
      /// <summary>
      /// The three flags are stored as given; entity access and non-top-chain are fixed.
      /// </summary>
      public User_UserIDSort(bool nullable, bool wrapped, bool isnamed) : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsEntityAccess = true;
        IsItemNamed = isnamed;
        IsTopChain = false;
      }
      public override SortNode CreateNode()
      {
        return new User_UserIDSort();
      }
      /// <summary>
      /// Copies the repository reference onto the clone.
      /// </summary>
      public override SortNode CreateCopy()
      {
        SortNode c = base.CreateCopy();
        (c as User_UserIDSort).set = set;
        return c;
      }
      public override string Name
      {
        get
        {
          return "User_UserID";
        }
      }
      public override string Property
      {
        get
        {
          return "User_UserID";
        }
      }
      public override SortNode Next
      {
        get
        {
          return _next;
        }
        set
        {
          _next = value;
        }
      }
      /// <summary>
      /// Runs the chain, then any then-by it returned, while Suc stays true.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode retNode;
        this.Append<T>(ref Enum, out retNode, out Suc);
        if (((retNode != null) && (retNode.CurrThenBy != null)) && Suc)
          retNode.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append<T>(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Adds the User_UserID step to the path and delegates all ordering to Next.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Expression p0;
          ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
          if (Provider.Accessor == null)
          {
            p0 = Expression.PropertyOrField(d, "User_UserID");
          }
          else
          {
            p0 = Expression.PropertyOrField(Provider.Accessor, "User_UserID");
          }
          Next.Provider.p = d;
          Next.Provider.Accessor = p0;
          Next.Append<T>(d, p0, ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// Keeps the received context and hands Next cac.User_UserID.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Provider.p = p;
          Provider.Accessor = cac;
          cac = Expression.PropertyOrField(cac, "User_UserID");
          Next.Provider.p = p;
          Next.Provider.Accessor = cac;
          Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Lookup is by MemberRef, not by table, so this join and the one in User_CreatedUserIDSort
      /// stay apart even though both target Users.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        SetRefInfo currRef = null;
        if (joins.CurrentRef == null)
        {
          currRef = joins.RefRoots.Where(d => d.MemberRef == "User_UserID").SingleOrDefault();
          if (currRef == null)
          {
            // Joins Users.ID to EventCalendar.UserID.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "UserID" }, MemberRef = "User_UserID" };
            joins.RefRoots.Add(currRef);
          }
        }
        else
        {
          currRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_UserID").SingleOrDefault();
          if (currRef == null)
          {
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "UserID" }, MemberRef = "User_UserID" };
            joins.CurrentRef.ChildRefs.Add(currRef);
            currRef.ParentRef = joins.CurrentRef;
          }
        }
        joins.CurrentRef = currRef;
        sqlexpr.CurrentPath = currRef.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
      }
      protected override void loadOptions()
      {
        // Offers the user repository's sort options as the next step.
        List<SortToken> lSO = UserRepoBase.GetSortOptions(true);
        List<SortNode> nextSortNodes = new List<SortNode>();
        foreach (SortToken t in lSO)
        {
          nextSortNodes.Add(t.Node);
          t.Node.IsTopChain = false;
        }
        _thenBys = nextSortNodes.ToArray();
      }// loadOptions
    }// User_UserIDSort


    /// <summary>
    /// Second route to the Users table, through User_CreatedUserID and the CreatedUserID column, so
    /// a query can sort by the creator as well as by the owner.
    /// </summary>
    public class User_CreatedUserIDSort : SortNode
    {
      private SortNode _next = null;
      protected UserRepoBase set = null;

      public User_CreatedUserIDSort() : base()
      {
        IsEntityAccess = true;
        IsTopChain = false;
      }
      /// <summary>
      /// Flags set as in the other reference nodes.
      /// </summary>
      public User_CreatedUserIDSort(bool nullable, bool wrapped, bool isnamed) : base()
      {
        IsNullable = nullable;
        IsNullWrapped = wrapped;
        IsEntityAccess = true;
        IsItemNamed = isnamed;
        IsTopChain = false;
      }
      public override SortNode CreateNode()
      {
        return new User_CreatedUserIDSort();
      }
      /// <summary>
      /// The clone keeps the same repository reference.
      /// </summary>
      public override SortNode CreateCopy()
      {
        SortNode c = base.CreateCopy();
        (c as User_CreatedUserIDSort).set = set;
        return c;
      }
      public override string Name
      {
        get
        {
          return "User_CreatedUserID";
        }
      }
      public override string Property
      {
        get
        {
          return "User_CreatedUserID";
        }
      }
      public override SortNode Next
      {
        get
        {
          return _next;
        }
        set
        {
          _next = value;
        }
      }
      /// <summary>
      /// Primary ordering first, then the returned then-by, if any and if no step failed.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode retNode;
        this.Append<T>(ref Enum, out retNode, out Suc);
        if (((retNode != null) && (retNode.CurrThenBy != null)) && Suc)
          retNode.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append<T>(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Extends the path by User_CreatedUserID; for a chain starting here Next receives d and
      /// d.User_CreatedUserID.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Expression p0;
          ParameterExpression d = (Provider.p == null) ? Expression.Parameter(typeof(T), "d") : Provider.p;
          if (Provider.Accessor == null)
          {
            p0 = Expression.PropertyOrField(d, "User_CreatedUserID");
          }
          else
          {
            p0 = Expression.PropertyOrField(Provider.Accessor, "User_CreatedUserID");
          }
          Next.Provider.p = d;
          Next.Provider.Accessor = p0;
          Next.Append<T>(d, p0, ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// Records p and cac, then gives Next the path one member longer.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Provider.p = p;
          Provider.Accessor = cac;
          cac = Expression.PropertyOrField(cac, "User_CreatedUserID");
          Next.Provider.p = p;
          Next.Provider.Accessor = cac;
          Next.Append<T>(p, cac, ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Its own MemberRef gives it a join entry separate from User_UserID; if both are used, the
      /// tree holds two entries for Users, each under its own name.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        SetRefInfo currRef = null;
        if (joins.CurrentRef == null)
        {
          currRef = joins.RefRoots.Where(d => d.MemberRef == "User_CreatedUserID").SingleOrDefault();
          if (currRef == null)
          {
            // Joins Users.ID to EventCalendar.CreatedUserID.
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "CreatedUserID" }, MemberRef = "User_CreatedUserID" };
            joins.RefRoots.Add(currRef);
          }
        }
        else
        {
          currRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "User_CreatedUserID").SingleOrDefault();
          if (currRef == null)
          {
            currRef = new SetRefInfo() { JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "Users", JointKeys_ = new string[] { "ID" }, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "EventCalendar", CurrKeys_ = new string[] { "CreatedUserID" }, MemberRef = "User_CreatedUserID" };
            joins.CurrentRef.ChildRefs.Add(currRef);
            currRef.ParentRef = joins.CurrentRef;
          }
        }
        joins.CurrentRef = currRef;
        sqlexpr.CurrentPath = currRef.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
      }
      protected override void loadOptions()
      {
        // Uses the same user sort options as User_UserIDSort.
        List<SortToken> lSO = UserRepoBase.GetSortOptions(true);
        List<SortNode> nextSortNodes = new List<SortNode>();
        foreach (SortToken t in lSO)
        {
          nextSortNodes.Add(t.Node);
          t.Node.IsTopChain = false;
        }
        _thenBys = nextSortNodes.ToArray();
      }// loadOptions
    }// User_CreatedUserIDSort


    /// <summary>
    /// Sort step that stays on, or returns to, the EventCalendar table itself, so that Next orders
    /// by one of its columns directly rather than through a reference.
    /// </summary>
    public class CurrTableSort : CurrTableSortBase
    {
      /// <summary>
      /// Identifier of the data-set type this node belongs to.
      /// </summary>
      public override string SetTypeID
      {
        get
        {
          return "EventCalendarSetDS";
        }
      }
      private SortNode _next = null;
      /// <summary>
      /// Only entity access is set here; IsTopChain is left as the base class sets it.
      /// </summary>
      public CurrTableSort() : base()
      {
        IsEntityAccess = true;
      }
      public override string Name
      {
        get
        {
          return "CurrentTable";
        }
      }
      public override string Property
      {
        get
        {
          return "CurrentTable";
        }
      }
      public override SortNode Next
      {
        get
        {
          return _next;
        }
        set
        {
          _next = value;
        }
      }
      public override SortNode CreateNode()
      {
        return new CurrTableSort();
      }
      /// <summary>
      /// Same pattern as the reference nodes: apply the chain, then any returned then-by while Suc
      /// is true.
      /// </summary>
      public override void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc)
      {
        SortNode retNode;
        this.Append<T>(ref Enum, out retNode, out Suc);
        if (((retNode != null) && (retNode.CurrThenBy != null)) && Suc)
          retNode.CurrThenBy.UpdateQuery<T>(ref Enum, out Suc);
      }
      public override void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc)
      {
        Append<T>(ref Enum, null, out next, out Suc);
      }
      /// <summary>
      /// Unlike the reference nodes, this adds no member: Next keeps the shared parameter but gets
      /// a null accessor, so its path starts again at the row.
      /// </summary>
      public override void Append<T>(ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Next.Provider.p = Provider.p;
          // Clearing the accessor is what returns the chain to the current table; a stale accessor
          // would make Next read its column from a referenced row.
          Next.Provider.Accessor = null;
          // The short overload is used so that Next builds its path from Provider.p alone.
          Next.Append<T>(ref Enum, Asc, out next, out Suc);
        }
      }// Append

      /// <summary>
      /// The incoming path cac is dropped on purpose; only the parameter p is kept, so Next starts
      /// from the row again.
      /// </summary>
      public override void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Asc, out SortNode next, out bool Suc)
      {
        Suc = true;
        next = null;
        if (Next != null)
        {
          Next.Provider.p = p;
          Next.Provider.Accessor = null;
          Next.Append<T>(ref Enum, Asc, out next, out Suc);
        }
      }// Append
      /// <summary>
      /// Moves the join cursor back to the top and clears the column prefix, so later columns are
      /// written against the EventCalendar table with no join path.
      /// </summary>
      public override void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins)
      {
        joins.CurrentRef = null;
        sqlexpr.CurrentPath = "";
        sqlexpr.PathAppended = false;
      }
      /// <summary>
      /// Left empty, so this node offers no then-by options of its own.
      /// </summary>
      protected override void loadOptions()
      {
      }
    }// CurrTableSort

  #endregion fields
  }// EventCalendarRepoBase


}
