/*
 * Builds a filter-expression node for CommunicationType entities, offering ID and TypeName
 * predicates, a "Communication." lead into related Communication records and, unless built for
 * member access, sub-expression and negation options. Calling GetFilter with that lead creates a
 * child CommunicationFilter and keeps it. Once that child exists, ChainTrans turns it into an Any
 * call over the entity's CommunicationEnum collection. SqlChainTrans instead registers a
 * CommunicationTypes.ID to Communications.TypeID join and has the child emit its SQL. Without a
 * child, both methods defer to FilterExpr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using GarreLix.RDB.Data.MembershipPlus;


namespace GarreLix.RDB.Data.MembershipPlus
{
    public class CommunicationTypeFilter: FilterExpr
    {
        /// <summary>
        /// Option list offered when no unary operator is pending; see Options for when
        /// _alterOptions is used instead.
        /// </summary>
        private List<PredicateMap> _options;

        public CommunicationTypeFilter(): this(false)
        {
        }

        /// <summary>
        /// Stays null until GetFilter is asked for "Communication."; its being non-null is what
        /// switches ChainTrans and SqlChainTrans to the related-collection path.
        /// </summary>
        private CommunicationFilter __Communication = null;
        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts is true when this filter is reached through another entity's member lead; the
        /// sub-expression and Not options are then left out and MemberAccess is set.
        /// </summary>
        public CommunicationTypeFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(CommunicationType);

            PredicateMap p;

            // The value parser uses Int32.Parse, so non-numeric text throws FormatException.
            NumericPredicate np_ID = new NumericPredicate("dbo", "CommunicationTypes", typeof(CommunicationType), typeof(Int32), "ID", "ID", false, false, (string v) => {return Int32.Parse(v);});
                np_ID.Parent_ = this;
            p = new PredicateMap("dbo", "CommunicationTypes", "ID", "ID", np_ID);
                _options.Add(p);

            // TypeName is offered as a choice among the nine listed names, with a StringPredicate
            // attached as its ValueFilter.
            DiscreteValuePredicate<string> dp_TypeName = new DiscreteValuePredicate<string>("dbo", "CommunicationTypes", typeof(CommunicationType), typeof(string), "TypeName", "TypeName", false, false, new string[] {"HomeAddress","WorkAddress","DaytimePhone","NighttimePhone","MobilePhone","ElectronicMail","InstantMessage","VoiceMail","WebSite"}, true);
                dp_TypeName.ValueFilter = new StringPredicate("dbo", "CommunicationTypes", typeof(CommunicationType), typeof(string), "TypeName", "TypeName", false, false);
                (dp_TypeName.ValueFilter as StringPredicate).xType_ = "String"; (dp_TypeName.ValueFilter as StringPredicate).dbType_ = "NVarChar";
                dp_TypeName.Parent_ = this;
            p = new PredicateMap("dbo", "CommunicationTypes", "TypeName", "TypeName", dp_TypeName);
                _options.Add(p);

            // This option has no predicate of its own; choosing the "Communication." lead goes
            // through IsParentAccess and GetFilter to a child filter.
            p = new PredicateMap("dbo", "CommunicationTypes", "CommunicationDot", "Communication.", null);
                _options.Add(p);

            if (!MemberOpts)
            {
                p = new PredicateMap("dbo", "CommunicationTypes", "", "(", null);
                p.Description = "Sub-expression";
                _options.Add(p);
            }

            if (!MemberOpts)
            {
                p = new PredicateMap("dbo", "CommunicationTypes", "", "!", null);
                p.Description = "Not";
                _options.Add(p);
            }

            // The alternate list holds only the sub-expression option, and only when MemberOpts is
            // false.
            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                p = new PredicateMap("dbo", "CommunicationTypes", "", "(", null);
                p.Description = "Sub-expression";
                _alterOptions.Add(p);
            }

            MemberAccess = MemberOpts;
        }

        protected CommunicationFilter _Communication
        {
            get {return __Communication;}
            set {__Communication = value;}
        }

        /// <summary>
        /// The copy keeps only EOF and is always built with MemberOpts false, so it has the full
        /// option list.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new CommunicationTypeFilter(){EOF = EOF};
        }

        public override FilterExpr CreateNew(bool host)
        {
            return new CommunicationTypeFilter(){IsHost = host, EOF = EOF};
        }

        public override List<PredicateMap> Options
        {
            // Because && binds tighter than ||, _alterOptions is used when childUop is set, or
            // when Uop is set and IsGroup is false; after a "!" that is not a group, for example,
            // only "(" is offered.
            get{return (childUop != null || Uop != null && !IsGroup) ? _alterOptions : _options;}
        }

        public override bool IsParentAccess(string Lead)
        {
            return Lead == "Communication.";
        }

        /// <summary>
        /// Repeated calls with "Communication." return the same child, which is built with member
        /// access on and points back to this node through OutterExpr; any other lead yields null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch(Lead)
            {
                case "Communication.":
                    if (_Communication == null)
                    {
                        _Communication = new CommunicationFilter(true);
                        _Communication.OutterExpr = this;
                    }
                    return _Communication;
            }

            return null;
        }

        /// <summary>
        /// The child's predicate is built against parameter x, wrapped as Func&lt;Communication,
        /// bool&gt; and passed to Any, so the result is true when at least one related
        /// Communication matches.
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
            if (_Communication != null)
            {
                // When p is given, its CommunicationEnum becomes the Any source instead of the one
                // read from d.
                if (p != null) p = Expression.PropertyOrField(p, "CommunicationEnum");
                var h = Expression.PropertyOrField(d, "CommunicationEnum");
                // The check matches by interface name only; when it finds IQueryable, the
                // Queryable overload is used so the predicate stays an expression tree.
                bool isIQCol = h.Type.GetInterfaces().Where(t => t.Name == "IQueryable").Any();

                string catchexpr;
                var x = Expression.Parameter(typeof(Communication), "x");
                Expression exp = _Communication.Output(x, null, translatestr, out catchexpr);
                LambdaExpression wherepred = Expression.Lambda<Func<Communication, bool>>(exp, new ParameterExpression[]{x});

                Expression src = p == null ? h : p;

                MethodInfo mi;
                if (!isIQCol)
                {
                    // Picks Any(IEnumerable<T>, Func<T,bool>) by shape; Single throws unless
                    // exactly one overload matches.
                    MethodInfo[] mis = typeof(Enumerable).GetMethods();
                    mi = mis.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                        m.GetParameters()[0].ParameterType.IsGenericType &&
                        m.GetParameters()[1].ParameterType.IsGenericType &&
                        m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>) &&
                        m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)).Single();
                    mi = mi.MakeGenericMethod(new Type[] {typeof(Communication)});
                }
                else
                {
                    // The Queryable overload takes Expression<Func<T,bool>> as its second
                    // parameter instead of a delegate.
                    MethodInfo[] mis = typeof(Queryable).GetMethods();
                    mi = mis.Where(m => m.Name == "Any" && m.GetParameters().Length == 2 && m.IsGenericMethod &&
                        m.GetParameters()[0].ParameterType.IsGenericType &&
                        m.GetParameters()[1].ParameterType.IsGenericType &&
                        m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>) &&
                        m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)).Single();
                    mi = mi.MakeGenericMethod(new Type[] {typeof(Communication)});
                }

                var q = Expression.Call(null, mi, new Expression[] {src, wherepred});

                // The readable form wraps the child's text in MemberAccessFmt with the translated
                // name "Communication"; it is empty when translatestr is false.
                strexpr = translatestr ? String.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication", null), catchexpr) : "";
                return q;
            }
            else
                return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
            if (_Communication != null)
            {
                // The join tree is marked as requiring unique results whenever this one-to-many
                // path is used.
                joins.UniqueRequired = true;
                CommunicationRepoBase rd_CommunicationRepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateCommunicationRepo();

                CommunicationType obj_2 = entity as CommunicationType;
                if (obj_2 != null)
                {
                    // When the entity is a CommunicationType, its Communications collection is
                    // cleared.
                    obj_2.Communications = null;
                }

                SetRefInfo tmpRef;
                // With no current reference the join is looked up among the roots, otherwise among
                // the current reference's children. An existing "_Communication_" entry is reused
                // so repeated access shares one join, and SingleOrDefault throws if duplicates
                // exist.
                if (joins.CurrentRef == null)
                {
                    tmpRef = joins.RefRoots.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (tmpRef == null)
                    {
                        tmpRef = new SetRefInfo();
                        tmpRef.JointSetPath_ = rspecs.mapSchema("dbo");
                        tmpRef.JointSetName_ = "Communications";
                        // Joins Communications.TypeID to CommunicationTypes.ID, with both schemas
                        // mapped through rspecs.
                        tmpRef.JointKeys_ = new string[]{"TypeID"};
                        tmpRef.CurrSetPath_ = rspecs.mapSchema("dbo");
                        tmpRef.CurrSetName_ = "CommunicationTypes";
                        tmpRef.CurrKeys_ = new string[]{"ID"};

                        tmpRef.MemberRef = "_Communication_";
                        joins.RefRoots.Add(tmpRef);
                    }
                }
                else
                {
                    tmpRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Communication_").SingleOrDefault();
                    if (tmpRef == null)
                    {
                        tmpRef = new SetRefInfo();
                        tmpRef.JointSetPath_ = rspecs.mapSchema("dbo");
                        tmpRef.JointSetName_ = "Communications";
                        tmpRef.JointKeys_ = new string[]{"TypeID"};
                        tmpRef.CurrSetPath_ = rspecs.mapSchema("dbo");
                        tmpRef.CurrSetName_ = "CommunicationTypes";
                        tmpRef.CurrKeys_ = new string[]{"ID"};

                        tmpRef.MemberRef = "_Communication_";
                        joins.CurrentRef.ChildRefs.Add(tmpRef);
                        // The back link lets path building walk up from this child to its
                        // ancestors.
                        tmpRef.ParentRef = joins.CurrentRef;
                    }
                }

                // The outer reference is saved and restored after the child runs, so later sibling
                // predicates resolve against the original join level.
                SetRefInfo currRef = joins.CurrentRef;
                joins.CurrentRef = tmpRef;
                tmpRef.SetRef = rd_CommunicationRepo;
                // Column references in the child's SQL are prefixed with the join path joined by
                // "_", followed by a dot.
                sqlexpr.CurrentPath = tmpRef.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;
                // The child is translated with no entity, so nothing is cleared at the nested
                // level.
                _Communication.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out expr);
                // The child's text is replaced with its MemberAccessFmt-wrapped form, or with an
                // empty string when translatestr is false.
                expr = translatestr ? String.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Communication", null), expr) : "";
                joins.CurrentRef = currRef;
            }
            else
                base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
    }
}
