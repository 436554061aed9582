/*
 * Builds and translates filter expressions over MemberNotification entities: it offers a predicate
 * per column plus four navigation leads, and turns a chosen navigation into either a LINQ
 * expression tree or a SQL join. The constructor fills the option lists, and Options picks one of
 * them depending on the unary-operator state. GetFilter creates a child filter for a navigation
 * lead on first request and caches it in one of four slots. ChainTrans and SqlChainTrans then test
 * those slots in a fixed order (Application_Ref, MemberNotificationTypeRef, UserRef,
 * NotificationTaskSchedule), translate only the first non-null one, and otherwise defer to the
 * base class. SqlChainTrans also moves joins.CurrentRef to the navigation's join node while the
 * child translates, then puts it back.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Linq.Expressions;
  using Expression = System.Linq.Expressions.Expression;
  using GarreLix.RDB.Data.MembershipPlus.Resources;

  /// <summary>
  /// Filter node for MemberNotification; child filters for related entities hang off it through the
  /// cached navigation slots below.
  /// </summary>
  public class MemberNotificationFilter : FilterExpr
  {
    /// <summary>
    /// Main option list: one entry per column, one per navigation lead and, for top-level filters
    /// only, the "(" and "!" entries; Options returns it unless a unary operator is pending.
    /// </summary>
    private List<PredicateMap> _options;

    /// <summary>
    /// Passing false gives the full top-level option set, including sub-expression and negation,
    /// which CreateNew relies on.
    /// </summary>
    public MemberNotificationFilter()
      : this(false)
    {
    }

    /// <summary>
    /// Cached child filters, one per navigation; each stays null until GetFilter is asked for its
    /// lead, and ChainTrans and SqlChainTrans use the first non-null one in declaration order.
    /// </summary>
    private Application_Filter __Application_Ref = null;
    private MemberNotificationTypeFilter __MemberNotificationTypeRef = null;
    private UserFilter __UserRef = null;
    private NotificationTaskScheduleFilter __NotificationTaskSchedule = null;

    /// <summary>
    /// Set to typeof(MemberNotification) by the constructor.
    /// </summary>
    protected System.Type EntityType = null;

    /// <summary>
    /// MemberOpts is true when the filter is nested under another one, which is how GetFilter
    /// builds its children; nested filters get no "(" or "!" entries, and the flag is also stored
    /// in MemberAccess.
    /// </summary>
    public MemberNotificationFilter(bool MemberOpts)
    {
      _options = new List<PredicateMap>();
      EntityType = typeof(MemberNotification);
      PredicateMap _opt;
      StringPredicate __id;
      // Each column predicate is built with schema "dbo", table "MemberNotifications", the entity
      // type, the CLR value type and the column name twice; Parent_ links it back to this filter,
      // and the PredicateMap with the same names goes into _options.
      __id = new StringPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(string), "ID", "ID", false, false);
      // GUID key columns are handled as strings, with xType_ and dbType_ describing the underlying
      // uniqueidentifier column.
      __id.xType_ = "GUID";
      __id.dbType_ = "UniqueIdentifier NOT NULL";
      __id.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "ID", "ID", __id);

      _options.Add(_opt);
      DateTimePredicate __createdDate;
      // Date columns are built with DateTimeKind.Utc.
      __createdDate = new DateTimePredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(DateTime), "CreatedDate", "CreatedDate", false, false, DateTimeKind.Utc);
      __createdDate.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "CreatedDate", "CreatedDate", __createdDate);

      _options.Add(_opt);
      NumericPredicate __priorityLevel;
      // The delegate converts option text to a boxed short, so "3" becomes (short)3, while "40000"
      // or "abc" makes Int16.Parse throw.
      __priorityLevel = new NumericPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(short), "PriorityLevel", "PriorityLevel", false, false, v => (object)Int16.Parse(v));
      __priorityLevel.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "PriorityLevel", "PriorityLevel", __priorityLevel);

      _options.Add(_opt);
      StringPredicate __title;
      __title = new StringPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(string), "Title", "Title", false, false);
      __title.xType_ = "String";
      __title.dbType_ = "NVarChar";
      __title.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "Title", "Title", __title);

      _options.Add(_opt);
      BoolPredicate __readOnce;
      // Nullable columns (ReadOnce, Boockmarked, Processed, ProcessedDate) use bool? or DateTime?
      // and pass true for the two flags that the non-null columns pass as false.
      __readOnce = new BoolPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(bool?), "ReadOnce", "ReadOnce", true, true);
      __readOnce.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "ReadOnce", "ReadOnce", __readOnce);

      _options.Add(_opt);
      NumericPredicate __readCount;
      __readCount = new NumericPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(short), "ReadCount", "ReadCount", false, false, v => (object)Int16.Parse(v));
      __readCount.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "ReadCount", "ReadCount", __readCount);

      _options.Add(_opt);
      BoolPredicate __boockmarked;
      __boockmarked = new BoolPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(bool?), "Boockmarked", "Boockmarked", true, true);
      __boockmarked.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "Boockmarked", "Boockmarked", __boockmarked);

      _options.Add(_opt);
      BoolPredicate __processed;
      __processed = new BoolPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(bool?), "Processed", "Processed", true, true);
      __processed.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "Processed", "Processed", __processed);

      _options.Add(_opt);
      DateTimePredicate __processedDate;
      __processedDate = new DateTimePredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(DateTime?), "ProcessedDate", "ProcessedDate", true, true, DateTimeKind.Utc);
      __processedDate.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "ProcessedDate", "ProcessedDate", __processedDate);

      _options.Add(_opt);
      StringPredicate __applicationID;
      __applicationID = new StringPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(string), "ApplicationID", "ApplicationID", false, false);
      __applicationID.xType_ = "GUID";
      __applicationID.dbType_ = "UniqueIdentifier NOT NULL";
      __applicationID.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "ApplicationID", "ApplicationID", __applicationID);

      _options.Add(_opt);
      NumericPredicate __typeID;
      // TypeID is an int column, so its text is parsed with Int32.Parse rather than Int16.Parse.
      __typeID = new NumericPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(int), "TypeID", "TypeID", false, false, v => (object)Int32.Parse(v));
      __typeID.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "TypeID", "TypeID", __typeID);

      _options.Add(_opt);
      StringPredicate __userID;
      __userID = new StringPredicate("dbo", "MemberNotifications", typeof(MemberNotification), typeof(string), "UserID", "UserID", false, false);
      __userID.xType_ = "GUID";
      __userID.dbType_ = "UniqueIdentifier NOT NULL";
      __userID.Parent_ = this;
      _opt = new PredicateMap("dbo", "MemberNotifications", "UserID", "UserID", __userID);

      _options.Add(_opt);
      // Navigation entries carry no predicate; their second name ends in a dot and must match the
      // leads tested in IsParentAccess and GetFilter exactly.
      _opt = new PredicateMap("dbo", "MemberNotifications", "Application_RefDot", "Application_Ref.");

      _options.Add(_opt);
      _opt = new PredicateMap("dbo", "MemberNotifications", "MemberNotificationTypeRefDot", "MemberNotificationTypeRef.");

      _options.Add(_opt);
      _opt = new PredicateMap("dbo", "MemberNotifications", "UserRefDot", "UserRef.");

      _options.Add(_opt);
      _opt = new PredicateMap("dbo", "MemberNotifications", "NotificationTaskScheduleDot", "NotificationTaskSchedule.");

      _options.Add(_opt);
      // Only a top-level filter offers opening a sub-expression or negating, so a nested member
      // filter cannot start a group or a "!".
      if (!MemberOpts)
      {
        _opt = new PredicateMap("dbo", "MemberNotifications", "", "(");
        _opt.Description = "Sub-expression";

        _options.Add(_opt);
      }

      if (!MemberOpts)
      {
        _opt = new PredicateMap("dbo", "MemberNotifications", "", "!");
        _opt.Description = "Not";

        _options.Add(_opt);
      }

      // _alterOptions replaces _options while a unary operator is pending; it holds just "(" at
      // top level and is empty for nested filters.
      _alterOptions = new List<PredicateMap>();
      if (!MemberOpts)
      {
        _opt = new PredicateMap("dbo", "MemberNotifications", "", "(");
        _opt.Description = "Sub-expression";

        _alterOptions.Add(_opt);
      }

      MemberAccess = MemberOpts;
    }

    /// <summary>
    /// Thin accessors over the cached navigation fields; GetFilter writes them, and the two
    /// translators read them.
    /// </summary>
    protected Application_Filter _Application_Ref 
    {
      set { __Application_Ref = value; }
      get { return __Application_Ref; }
    }

    protected MemberNotificationTypeFilter _MemberNotificationTypeRef 
    {
      set { __MemberNotificationTypeRef = value; }
      get { return __MemberNotificationTypeRef; }
    }

    protected UserFilter _UserRef 
    {
      set { __UserRef = value; }
      get { return __UserRef; }
    }

    protected NotificationTaskScheduleFilter _NotificationTaskSchedule 
    {
      set { __NotificationTaskSchedule = value; }
      get { return __NotificationTaskSchedule; }
    }

    /// <summary>
    /// The copy carries only EOF; it comes from the parameterless constructor, so it has the full
    /// option set and no cached child filters.
    /// </summary>
    public override IExpressionNode CreateNew()
    {
      return new MemberNotificationFilter() { EOF = EOF };
    }

    /// <summary>
    /// Same as CreateNew(), but IsHost is also set from the argument.
    /// </summary>
    public override FilterExpr CreateNew(bool host)
    {
      return new MemberNotificationFilter() { IsHost = host, EOF = EOF };
    }

    /// <summary>
    /// When childUop is set, or Uop is set and this node is not a group, only the alternate list is
    /// offered, so no column or navigation can be chosen in that state.
    /// </summary>
    public override List<PredicateMap> Options
    {
      get
      {
        if (childUop != null || (Uop != null && !IsGroup)) return _alterOptions;
        return _options;
      }
    }

    /// <summary>
    /// Comparison is exact and case-sensitive, and the trailing dot is part of each lead.
    /// </summary>
    public override Boolean IsParentAccess(String Lead)
    {
      return (Lead == "Application_Ref.") || (Lead == "MemberNotificationTypeRef.") || (Lead == "UserRef.") || (Lead == "NotificationTaskSchedule.");
    }

    /// <summary>
    /// The first call for a lead creates a nested child filter (MemberOpts true), sets its
    /// OutterExpr to this node and caches it; later calls with the same lead return the same
    /// instance, and an unknown lead returns null.
    /// </summary>
    public override IExpressionNode GetFilter(String Lead)
    {
      switch (Lead)
      {
        case "Application_Ref.":
        {
          if (_Application_Ref == null)
          {
            _Application_Ref = new Application_Filter(true);
            _Application_Ref.OutterExpr = this;
          }
          return _Application_Ref;
        }
        case "MemberNotificationTypeRef.":
        {
          if (_MemberNotificationTypeRef == null)
          {
            _MemberNotificationTypeRef = new MemberNotificationTypeFilter(true);
            _MemberNotificationTypeRef.OutterExpr = this;
          }
          return _MemberNotificationTypeRef;
        }
        case "UserRef.":
        {
          if (_UserRef == null)
          {
            _UserRef = new UserFilter(true);
            _UserRef.OutterExpr = this;
          }
          return _UserRef;
        }
        case "NotificationTaskSchedule.":
        {
          if (_NotificationTaskSchedule == null)
          {
            _NotificationTaskSchedule = new NotificationTaskScheduleFilter(true);
            _NotificationTaskSchedule.OutterExpr = this;
          }
          return _NotificationTaskSchedule;
        }
      }
      return null;
    }

    /// <summary>
    /// d is the expression for the current entity and p an optional second expression; both are
    /// advanced to the navigation member before the child's Output runs. strexpr wraps the child's
    /// text in MemberAccessFmt with the translated member name, or is empty when translatestr is
    /// false.
    /// </summary>
    public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
    {
      String xexpr;
      Expression __expr;
      if (_Application_Ref != null)
      {
        // p is advanced only when supplied; a null p passes through to the child unchanged.
        if (p != null) p = Expression.PropertyOrField(p, "Application_Ref");
        __expr = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out xexpr);
        strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), xexpr) : "";
        return __expr;
      }
      else
        if (_MemberNotificationTypeRef != null)
        {
          if (p != null) p = Expression.PropertyOrField(p, "MemberNotificationTypeRef");
          __expr = _MemberNotificationTypeRef.Output(Expression.PropertyOrField(d, "MemberNotificationTypeRef"), p, translatestr, out xexpr);
          strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotificationTypeRef", null), xexpr) : "";
          return __expr;
        }
        else
          if (_UserRef != null)
          {
            if (p != null) p = Expression.PropertyOrField(p, "UserRef");
            __expr = _UserRef.Output(Expression.PropertyOrField(d, "UserRef"), p, translatestr, out xexpr);
            strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), xexpr) : "";
            return __expr;
          }
          else
            if (_NotificationTaskSchedule != null)
            {
              // The collection navigation is matched through the NotificationTaskScheduleEnum
              // member and becomes an Any(collection, x => childPredicate) call instead of a plain
              // member access.
              if (p != null) p = Expression.PropertyOrField(p, "NotificationTaskScheduleEnum");
              var memex = Expression.PropertyOrField(d, "NotificationTaskScheduleEnum");
              // Matching by the simple name "IQueryable" finds the non-generic interface, which
              // IQueryable<T> also implements, so any queryable member type selects Queryable.Any.
              var is_query = memex.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();
              // The child predicate is built over a fresh element parameter x and gets a null p,
              // because it is evaluated once per schedule element.
              var cexpr = Expression.Parameter(typeof(NotificationTaskSchedule), "x");
              Expression __expr2 = _NotificationTaskSchedule.Output(cexpr, null, translatestr, out xexpr);
              var fexpr = Expression.Lambda<Func<NotificationTaskSchedule, bool>>(__expr2, cexpr);
              // When p is supplied, Any runs over p's member; memex is still used for the
              // IQueryable check and as the source when p is null.
              Expression __expr1 = p == null ? memex : p;
              // Reflection picks the two-parameter generic Any overload, taking Func<,> from
              // Enumerable or Expression<> from Queryable, and closes it over
              // NotificationTaskSchedule; Single throws unless exactly one overload matches.
              var anfunc = !is_query ? typeof(Enumerable).GetMethods().Where(m => m.Name == "Any" &&
                                        m.GetParameters().Length == 2 &&
                                        m.IsGenericMethod &&
                                        m.GetParameters()[0].ParameterType.IsGenericType &&
                                        m.GetParameters()[1].ParameterType.IsGenericType &&
                                        m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                                        m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single().MakeGenericMethod(typeof(NotificationTaskSchedule)) :
                                          typeof(Queryable).GetMethods().Where(m => m.Name == "Any" &&
                                            m.GetParameters().Length == 2 &&
                                            m.IsGenericMethod &&
                                            m.GetParameters()[0].ParameterType.IsGenericType &&
                                            m.GetParameters()[1].ParameterType.IsGenericType &&
                                            m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                                            m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single().MakeGenericMethod(typeof(NotificationTaskSchedule));
              // Expression.Call quotes the lambda when the Queryable overload expects
              // Expression<Func<...>>, and passes it as a delegate expression for the Enumerable
              // overload.
              var __expr3 = Expression.Call(null, anfunc, new Expression[] { __expr1, fexpr });
              strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule", null), xexpr) : "";
              return __expr3;
            }
            else
              return base.ChainTrans(d, p, translatestr, out strexpr);
    }

    /// <summary>
    /// For the first cached navigation, this registers a join node in the joins tree keyed by
    /// MemberRef, points joins.CurrentRef at it while the child filter emits SQL, and restores it
    /// afterwards so sibling clauses resolve against the outer level.
    /// </summary>
    public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, Object entity, bool translatestr, out String expr)
    {
      if (_Application_Ref != null)
      {
        // Many-to-one navigations set UniqueRequired false, while the collection navigation sets
        // it true.
        joins.UniqueRequired = false;
        // The current DB context must be a MembershipPlusRepoBase, because it supplies the
        // repository that loads related entities and is stored on the join node.
        var __repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
        var inst = entity as MemberNotification;

        if (inst != null)
        {
          // The parent is loaded only when the entity's reference is still null, and it is written
          // back onto the entity, so the entity passed in is modified.
          if (inst.Application_Ref == null) inst.Application_Ref = __repo.LoadUpperApplication_Ref(cntx, inst);
        }
        SetRefInfo __joint;
        if (joins.CurrentRef == null)
        {
          // A join for the same MemberRef is reused, so using the navigation twice yields one
          // join; SingleOrDefault throws if the list already holds two nodes with that key.
          __joint = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
          if (__joint == null)
          {
            __joint = new SetRefInfo();
            __joint.JointSetPath_ = rspecs.mapSchema("dbo");
            __joint.JointSetName_ = "Applications";
            __joint.JointKeys_ = new String[] { "ID" };
            __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
            __joint.CurrSetName_ = "MemberNotifications";
            // The join condition pairs MemberNotifications.ApplicationID with Applications.ID.
            __joint.CurrKeys_ = new String[] { "ApplicationID" };
            __joint.MemberRef = "_Application_Ref_";
            joins.RefRoots.Add(__joint);
          }
        }
        else
        {
          // Nested under another join, the node is looked up among CurrentRef's children and, when
          // new, is linked to it through ParentRef.
          __joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
          if (__joint == null)
          {
            __joint = new SetRefInfo();
            __joint.JointSetPath_ = rspecs.mapSchema("dbo");
            __joint.JointSetName_ = "Applications";
            __joint.JointKeys_ = new String[] { "ID" };
            __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
            __joint.CurrSetName_ = "MemberNotifications";
            __joint.CurrKeys_ = new String[] { "ApplicationID" };
            __joint.MemberRef = "_Application_Ref_";
            joins.CurrentRef.ChildRefs.Add(__joint);
            __joint.ParentRef = joins.CurrentRef;
          }
        }
        var __saveref = joins.CurrentRef; 
        joins.CurrentRef = __joint;
        __joint.SetRef = __repo;
        // The SQL column prefix comes from the join node's path joined with "_", plus a trailing
        // dot, so the child's columns are qualified against this join.
        sqlexpr.CurrentPath = __joint.GetRefPath("_") + ".";
        sqlexpr.PathAppended = true;
        // The child receives the loaded parent entity, or null when no MemberNotification was
        // passed.
        _Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, inst != null ? inst.Application_Ref : null, translatestr, out expr);
        expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref", null), expr) : "";
        // Restoring the saved reference is required even for a root join, whose saved value is
        // null.
        joins.CurrentRef = __saveref;
      }
      else
        if (_MemberNotificationTypeRef != null)
        {
          // Same pattern as Application_Ref, with the join on MemberNotifications.TypeID =
          // MemberNotificationTypes.ID.
          joins.UniqueRequired = false;
          var __repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
          var inst = entity as MemberNotification;

          if (inst != null)
          {
            // Loads the type entity only if it is missing, writing it back onto the entity.
            if (inst.MemberNotificationTypeRef == null) inst.MemberNotificationTypeRef = __repo.LoadUpperMemberNotificationTypeRef(cntx, inst);
          }
          SetRefInfo __joint;
          if (joins.CurrentRef == null)
          {
            __joint = joins.RefRoots.Where(d => d.MemberRef == "_MemberNotificationTypeRef_").SingleOrDefault();
            if (__joint == null)
            {
              __joint = new SetRefInfo();
              __joint.JointSetPath_ = rspecs.mapSchema("dbo");
              __joint.JointSetName_ = "MemberNotificationTypes";
              __joint.JointKeys_ = new String[] { "ID" };
              __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
              __joint.CurrSetName_ = "MemberNotifications";
              __joint.CurrKeys_ = new String[] { "TypeID" };
              __joint.MemberRef = "_MemberNotificationTypeRef_";
              joins.RefRoots.Add(__joint);
            }
          }
          else
          {
            // Nested lookup under CurrentRef, reusing a matching child node or creating and
            // linking a new one.
            __joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_MemberNotificationTypeRef_").SingleOrDefault();
            if (__joint == null)
            {
              __joint = new SetRefInfo();
              __joint.JointSetPath_ = rspecs.mapSchema("dbo");
              __joint.JointSetName_ = "MemberNotificationTypes";
              __joint.JointKeys_ = new String[] { "ID" };
              __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
              __joint.CurrSetName_ = "MemberNotifications";
              __joint.CurrKeys_ = new String[] { "TypeID" };
              __joint.MemberRef = "_MemberNotificationTypeRef_";
              joins.CurrentRef.ChildRefs.Add(__joint);
              __joint.ParentRef = joins.CurrentRef;
            }
          }
          var __saveref = joins.CurrentRef; 
          joins.CurrentRef = __joint;
          __joint.SetRef = __repo;
          sqlexpr.CurrentPath = __joint.GetRefPath("_") + ".";
          sqlexpr.PathAppended = true;
          // The child translates against the loaded type entity, or null without an instance.
          _MemberNotificationTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, inst != null ? inst.MemberNotificationTypeRef : null, translatestr, out expr);
          expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("MemberNotificationTypeRef", null), expr) : "";
          joins.CurrentRef = __saveref;
        }
        else
          if (_UserRef != null)
          {
            // Same pattern again, with the join on MemberNotifications.UserID = Users.ID.
            joins.UniqueRequired = false;
            var __repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
            var inst = entity as MemberNotification;

            if (inst != null)
            {
              // Loads the user only if it is missing, writing it back onto the entity.
              if (inst.UserRef == null) inst.UserRef = __repo.LoadUpperUserRef(cntx, inst);
            }
            SetRefInfo __joint;
            if (joins.CurrentRef == null)
            {
              __joint = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
              if (__joint == null)
              {
                __joint = new SetRefInfo();
                __joint.JointSetPath_ = rspecs.mapSchema("dbo");
                __joint.JointSetName_ = "Users";
                __joint.JointKeys_ = new String[] { "ID" };
                __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
                __joint.CurrSetName_ = "MemberNotifications";
                __joint.CurrKeys_ = new String[] { "UserID" };
                __joint.MemberRef = "_UserRef_";
                joins.RefRoots.Add(__joint);
              }
            }
            else
            {
              __joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
              if (__joint == null)
              {
                __joint = new SetRefInfo();
                __joint.JointSetPath_ = rspecs.mapSchema("dbo");
                __joint.JointSetName_ = "Users";
                __joint.JointKeys_ = new String[] { "ID" };
                __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
                __joint.CurrSetName_ = "MemberNotifications";
                __joint.CurrKeys_ = new String[] { "UserID" };
                __joint.MemberRef = "_UserRef_";
                joins.CurrentRef.ChildRefs.Add(__joint);
                __joint.ParentRef = joins.CurrentRef;
              }
            }
            var __saveref = joins.CurrentRef; 
            joins.CurrentRef = __joint;
            __joint.SetRef = __repo;
            sqlexpr.CurrentPath = __joint.GetRefPath("_") + ".";
            sqlexpr.PathAppended = true;
            // The child translates against the loaded user, or null without an instance.
            _UserRef.ToSql(cntx, rspecs, sqlexpr, joins, inst != null ? inst.UserRef : null, translatestr, out expr);
            expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserRef", null), expr) : "";
            joins.CurrentRef = __saveref;
          }
          else
            if (_NotificationTaskSchedule != null)
            {
              // The collection navigation sets UniqueRequired true, unlike the three single-valued
              // ones.
              joins.UniqueRequired = true;
              var __repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateMemberNotificationRepo();
              var inst = entity as MemberNotification;

              if (inst != null)
              {
                // The entity's NotificationTaskSchedules collection is cleared rather than loaded,
                // and the child below always gets a null entity.
                inst.NotificationTaskSchedules = null;
              }

              SetRefInfo __joint;
              if (joins.CurrentRef == null)
              {
                __joint = joins.RefRoots.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                if (__joint == null)
                {
                  __joint = new SetRefInfo();
                  __joint.JointSetPath_ = rspecs.mapSchema("dbo");
                  __joint.JointSetName_ = "NotificationTaskSchedules";
                  // Key direction is reversed here: NotificationTaskSchedules.NotificationID joins
                  // to MemberNotifications.ID.
                  __joint.JointKeys_ = new String[] { "NotificationID" };
                  __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
                  __joint.CurrSetName_ = "MemberNotifications";
                  __joint.CurrKeys_ = new String[] { "ID" };
                  __joint.MemberRef = "_NotificationTaskSchedule_";
                  joins.RefRoots.Add(__joint);
                }
              }
              else
              {
                __joint = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_NotificationTaskSchedule_").SingleOrDefault();
                if (__joint == null)
                {
                  __joint = new SetRefInfo();
                  __joint.JointSetPath_ = rspecs.mapSchema("dbo");
                  __joint.JointSetName_ = "NotificationTaskSchedules";
                  __joint.JointKeys_ = new String[] { "NotificationID" };
                  __joint.CurrSetPath_ = rspecs.mapSchema("dbo");
                  __joint.CurrSetName_ = "MemberNotifications";
                  __joint.CurrKeys_ = new String[] { "ID" };
                  __joint.MemberRef = "_NotificationTaskSchedule_";
                  joins.CurrentRef.ChildRefs.Add(__joint);
                  __joint.ParentRef = joins.CurrentRef;
                }
              }
              var __saveref = joins.CurrentRef; 
              joins.CurrentRef = __joint;
              __joint.SetRef = __repo;
              sqlexpr.CurrentPath = __joint.GetRefPath("_") + ".";
              sqlexpr.PathAppended = true;
              // No single related instance exists for a collection, so null is passed as the
              // entity.
              _NotificationTaskSchedule.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);
              expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("NotificationTaskSchedule", null), expr) : "";
              // Restores the outer join context for any following clauses.
              joins.CurrentRef = __saveref;
            }
            else
              base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
    }
  }
}
