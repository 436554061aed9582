///////////////////////////////
//
// Binded to Table dbo.UserAssociations
//
///////////////////////////////

using System;
using System.Data;
using System.Web.UI;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus.Resources;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Builds one node of a filter-expression tree over UserAssociation records and turns it into
    /// either a LINQ expression or a SQL fragment with joins. The constructor fills a menu of
    /// options: one typed predicate per column, three navigation leads ending in "." for the
    /// related type and the two user records, and, for a top-level filter only, the "(" and "!"
    /// operators. Choosing a lead makes GetFilter create and cache a nested filter in one of three
    /// fields. ChainTrans and SqlChainTrans test those fields in a fixed order and hand the work to
    /// the first one that is set; if none is set, they fall back to the base class. Options
    /// switches to the shorter alternative list while a unary operator is attached to the node.
    /// </summary>
    public class UserAssociationFilter : FilterExpr
    {
        /// <summary>
        /// Main option list. Each entry is either a column predicate or, with a null predicate, a
        /// navigation lead or an operator token that the expression builder acts on.
        /// </summary>
        private List<PredicateMap> _options;

        /// <summary>
        /// Passing false makes this a top-level filter, so its menus also contain the "("
        /// sub-expression and "!" negation entries.
        /// </summary>
        public UserAssociationFilter() : this(false)
        {
        }

        /// <summary>
        /// Nested filters for the three navigations. They stay null until GetFilter creates them.
        /// The translate methods check them in this order (type, from-user, to-user), so only the
        /// first non-null one is ever translated.
        /// </summary>
        private UserAssociationTypeFilter __UserAssociationTypeRef = null;
		private UserFilter __User_FromUserID = null;
		private UserFilter __User_ToUserID = null;

        protected Type EntityType = null;
        /// <summary>
        /// MemberOpts is true when this filter is reached through another filter's navigation lead,
        /// as GetFilter below does for its own nested filters. Such a filter leaves out the "(" and
        /// "!" entries and gets MemberAccess set.
        /// </summary>
        public UserAssociationFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(UserAssociation);
            PredicateMap pm = null;
            UnitPredicateBase predicate = null;

            // FromUserID is held as a String on the entity, while xType_ and dbType_ record that
            // the column is a GUID of type UniqueIdentifier NOT NULL. Every non-nullable column
            // here passes false, false for the two flags.
            predicate = new StringPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(String), "FromUserID", "FromUserID", false, false);
            ((StringPredicate)predicate).xType_ = "GUID";
            ((StringPredicate)predicate).dbType_ = "UniqueIdentifier NOT NULL";
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "FromUserID", "FromUserID", predicate);
            _options.Add(pm);

            predicate = new StringPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(String), "ToUserID", "ToUserID", false, false);
            ((StringPredicate)predicate).xType_ = "GUID";
            ((StringPredicate)predicate).dbType_ = "UniqueIdentifier NOT NULL";
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "ToUserID", "ToUserID", predicate);
            _options.Add(pm);

            // TypeID is a non-nullable Int32 and uses Int32.Parse, so "12" gives 12 but "abc"
            // throws FormatException. The nullable columns below use TryParse instead and yield
            // null for such text.
            predicate = new NumericPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Int32), "TypeID", "TypeID", false, false,
                (v) => Int32.Parse(v)
                );
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "TypeID", "TypeID", predicate);
            _options.Add(pm);

            // CreateDate and the two later date columns are all built with DateTimeKind.Utc.
            predicate = new DateTimePredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(DateTime), "CreateDate", "CreateDate", false, false, DateTimeKind.Utc);
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "CreateDate", "CreateDate", predicate);
            _options.Add(pm);

            // Nullable Int32 column: "7" parses to 7, while "" or "x" makes TryParse fail and the
            // lambda returns null rather than throwing.
            predicate = new NumericPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Nullable<Int32>), "AssocCount", "AssocCount", true, true,
                (v) => { Int32 i; if (Int32.TryParse(v, out i)) return i; return null; }
                );
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "AssocCount", "AssocCount", predicate);
            _options.Add(pm);

            // AssocMemo is the only string column with the first flag true and the second false;
            // the nullable numeric and date columns pass true, true.
            predicate = new StringPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(String), "AssocMemo", "AssocMemo", true, false);
            ((StringPredicate)predicate).xType_ = "String";
            ((StringPredicate)predicate).dbType_ = "NVarChar";
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "AssocMemo", "AssocMemo", predicate);
            _options.Add(pm);

            predicate = new NumericPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Nullable<Int32>), "InteractCount", "InteractCount", true, true,
                (v) => { Int32 i; if (Int32.TryParse(v, out i)) return i; return null; }
                );
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "InteractCount", "InteractCount", predicate);
            _options.Add(pm);

            predicate = new DateTimePredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Nullable<DateTime>), "LastAssoc", "LastAssoc", true, true, DateTimeKind.Utc);
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "LastAssoc", "LastAssoc", predicate);
            _options.Add(pm);

            predicate = new DateTimePredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Nullable<DateTime>), "LastInteract", "LastInteract", true, true, DateTimeKind.Utc);
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "LastInteract", "LastInteract", predicate);
            _options.Add(pm);

            predicate = new NumericPredicate("dbo", "UserAssociations", typeof(UserAssociation), typeof(Nullable<Int32>), "Votes", "Votes", true, true,
                (v) => { Int32 i; if (Int32.TryParse(v, out i)) return i; return null; }
                );
            predicate.Parent_ = this;
            pm = new PredicateMap("dbo", "UserAssociations", "Votes", "Votes", predicate);
            _options.Add(pm);


            // Navigation entries carry no predicate because the nested filter comes from
            // GetFilter. The lead strings "UserAssociationTypeRef.", "User_FromUserID." and
            // "User_ToUserID." must match the cases in IsParentAccess and GetFilter exactly, or a
            // chosen lead will resolve to nothing.
            pm = new PredicateMap("dbo", "UserAssociations", "UserAssociationTypeRefDot", "UserAssociationTypeRef.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "UserAssociations", "User_FromUserIDDot", "User_FromUserID.", null);
            _options.Add(pm);
            pm = new PredicateMap("dbo", "UserAssociations", "User_ToUserIDDot", "User_ToUserID.", null);
            _options.Add(pm);
		

            // Grouping and negation are offered only when MemberOpts is false, so a filter reached
            // through a navigation lead offers only columns and further leads.
            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "UserAssociations", "", "(", null);
                pm.Description = "Sub-expression";
                _options.Add(pm);
            }


            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "UserAssociations", "", "!", null);
                pm.Description = "Not";
                _options.Add(pm);
            }

            // _alterOptions is not declared in this class. It is rebuilt here with at most the "("
            // entry, and it stays empty for a member-access filter.
            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                pm = new PredicateMap("dbo", "UserAssociations", "", "(", null);
                pm.Description = "Sub-expression";
                _alterOptions.Add(pm);
            }

            // Set last, after both option lists are complete, from the same flag that trimmed
            // them.
            MemberAccess = MemberOpts;
        }

        /// <summary>
        /// Always uses the parameterless constructor, so the copy is a top-level filter whatever
        /// MemberOpts this instance had; only EOF is carried over.
        /// </summary>
        public override IExpressionNode CreateNew()
        {
            return new UserAssociationFilter() { EOF = this.EOF };
        }

        /// <summary>
        /// Same as the other overload, plus IsHost taken from the argument.
        /// </summary>
        public override FilterExpr CreateNew(bool host)
        {
            return new UserAssociationFilter() { IsHost = host, EOF = this.EOF };
        }


        public override System.Collections.Generic.List<PredicateMap> Options
        {
            get
            {
                // When a unary operator is attached (a childUop, or a Uop outside a group), only
                // the alternative list is offered: "(" for a top-level filter, or nothing for a
                // member filter. Otherwise the full column and navigation list is returned.
                if (childUop != null || (Uop != null && !IsGroup)) return _alterOptions;
                return _options;
            }
        }

        /// <summary>
        /// Recognises exactly the three navigation leads registered in the constructor; any other
        /// string, including null, gives false.
        /// </summary>
        public override bool IsParentAccess(string Lead)
        {
            if (Lead == "UserAssociationTypeRef.") return true;
			if (Lead == "User_FromUserID.") return true;
			if (Lead == "User_ToUserID.") return true;
            return false;
        }



        /// <summary>
        /// Creates each nested filter lazily with MemberOpts true and links it back through
        /// OutterExpr, so later calls with the same lead return the same instance. An unknown lead
        /// returns null without changing any state.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch (Lead)
            {
                case "UserAssociationTypeRef.":
                    if (_UserAssociationTypeRef == null)
                    {
                        _UserAssociationTypeRef = new UserAssociationTypeFilter(true);
                        _UserAssociationTypeRef.OutterExpr = this;
                    }
                    return _UserAssociationTypeRef;
                case "User_FromUserID.":
                    if (_User_FromUserID == null)
                    {
                        _User_FromUserID = new UserFilter(true);
                        _User_FromUserID.OutterExpr = this;
                    }
                    return _User_FromUserID;
                case "User_ToUserID.":
                    if (_User_ToUserID == null)
                    {
                        _User_ToUserID = new UserFilter(true);
                        _User_ToUserID.OutterExpr = this;
                    }
                    return _User_ToUserID;
            }
            return null;
        }

        /// <summary>
        /// Plain wrappers over the backing fields; the translate methods test these for null to
        /// decide which navigation is active.
        /// </summary>
        protected UserAssociationTypeFilter _UserAssociationTypeRef
        {
            get
            {
                return __UserAssociationTypeRef;
            }
            set
            {
                __UserAssociationTypeRef = value;
            }
        }

        protected UserFilter _User_FromUserID
        {
            get
            {
                return __User_FromUserID;
            }
            set
            {
                __User_FromUserID = value;
            }
        }

        protected UserFilter _User_ToUserID
        {
            get
            {
                return __User_ToUserID;
            }
            set
            {
                __User_ToUserID = value;
            }
        }


        /// <summary>
        /// d is the data expression the member is read from; p, when not null, is moved along to
        /// the same member so both stay aligned for the nested filter's Output. The text form wraps
        /// the nested text in StringResources.MemberAccessFmt together with the translated member
        /// name, and is "" when translatestr is false.
        /// </summary>
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out String strexpr)
        {
            string dummy;
            Expression linqexpr;
            
            if (_UserAssociationTypeRef != null)
            {
                if (p != null) p = Expression.PropertyOrField(p, "UserAssociationTypeRef");
                // Only this branch runs if the type filter exists, even when a user filter was
                // also created, because the later branches sit behind else.
                linqexpr = _UserAssociationTypeRef.Output(Expression.PropertyOrField(d, "UserAssociationTypeRef"), p, translatestr, out dummy);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociationTypeRef", null), dummy) : "";
                return linqexpr;
            }
            else
            if (_User_FromUserID != null)
            {
                if (p != null) p = Expression.PropertyOrField(p, "User_FromUserID");
                linqexpr = _User_FromUserID.Output(Expression.PropertyOrField(d, "User_FromUserID"), p, translatestr, out dummy);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromUserID", null), dummy) : "";
                return linqexpr;
            }
            else
            if (_User_ToUserID != null)
            {
                if (p != null) p = Expression.PropertyOrField(p, "User_ToUserID");
                linqexpr = _User_ToUserID.Output(Expression.PropertyOrField(d, "User_ToUserID"), p, translatestr, out dummy);
                strexpr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToUserID", null), dummy) : "";
                return linqexpr;
            }
            else
                return base.ChainTrans(d, p, translatestr, out strexpr);
        }


        /// <summary>
        /// Adds a join node for the active navigation to the join tree, moves CurrentRef onto it
        /// while the nested filter writes its SQL, and then puts CurrentRef back. With no
        /// navigation active, it defers to the base class.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, Object entity, bool translatestr, out String expr)
        {
            SetRefInfo ofk;
			SetRefInfo orgref;
			MembershipPlusRepoBase mpb;
			String loprndstr;
            
            if (_UserAssociationTypeRef != null)
            {
				joins.UniqueRequired = false;
				// Requires cntx.CurrentDBContext to be a MembershipPlusRepoBase. With any other
				// context the as-cast yields null, and the repository call on the next line
				// throws.
				mpb = (cntx.CurrentDBContext as MembershipPlusRepoBase);
                UserAssociationRepoBase rb = mpb.CreateUserAssociationRepo();
                UserAssociation nent = entity as UserAssociation;
                // When an entity is supplied and its parent reference is unloaded, the parent is
                // loaded through the repository so the nested ToSql gets a populated object; with
                // no UserAssociation entity, null is passed down instead.
                if (nent != null)
                {
                    if (nent.UserAssociationTypeRef == null)
                        nent.UserAssociationTypeRef = rb.LoadUpperUserAssociationTypeRef(cntx, nent);
                }

                // With no current join, the node is looked up among the roots; otherwise it is
                // looked up among the current node's children. Matching on MemberRef lets repeated
                // conditions on the same navigation reuse one join. A new node is added only when
                // the lookup misses, which keeps SingleOrDefault from finding duplicates.
                if (joins.CurrentRef == null)
                {
                    ofk = joins.RefRoots.Where(d => d.MemberRef == "_UserAssociationTypeRef_").SingleOrDefault();
                    if (ofk == null)
                    {
                        // Describes the join UserAssociationTypes.ID = UserAssociations.TypeID,
                        // with both schema paths mapped from "dbo" through rspecs.
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserAssociationTypes",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "TypeID" },
                            MemberRef = "_UserAssociationTypeRef_"
                        };

                        joins.RefRoots.Add(ofk);
                    }
                }
                else
                {
                    ofk = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserAssociationTypeRef_").SingleOrDefault();
                    if (ofk == null)
                    {
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "UserAssociationTypes",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "TypeID" },
                            MemberRef = "_UserAssociationTypeRef_"
                        };

                        joins.CurrentRef.ChildRefs.Add(ofk);
                        // ParentRef links the child back so GetRefPath can build the full path
                        // through the enclosing joins.
                        ofk.ParentRef = joins.CurrentRef;
                    }
                }

                // Keeps the previous CurrentRef so deeper joins made by the nested filter hang
                // under ofk, and later siblings go back under the original node.
                orgref = joins.CurrentRef;
                joins.CurrentRef = ofk;
                ofk.SetRef = (IJointSet)rb;

                // Column references written by the nested filter are prefixed with this join's
                // path, built by GetRefPath("_"), followed by ".".
                sqlexpr.CurrentPath = ofk.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                _UserAssociationTypeRef.ToSql(cntx, rspecs, sqlexpr, joins, nent != null ? nent.UserAssociationTypeRef : null, translatestr, out loprndstr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("UserAssociationTypeRef", null), loprndstr) : "";

                // Restoring here is required; without it, later conditions at this level would
                // attach their joins under the type join.
                joins.CurrentRef = orgref;
            }
            else
            if (_User_FromUserID != null)
            {
				// Same steps as the type branch, but joining Users.ID to
				// UserAssociations.FromUserID.
				joins.UniqueRequired = false;
				mpb = (cntx.CurrentDBContext as MembershipPlusRepoBase);
                UserAssociationRepoBase rb = mpb.CreateUserAssociationRepo();
                UserAssociation nent = entity as UserAssociation;
                if (nent != null)
                {
                    if (nent.User_FromUserID == null)
                        nent.User_FromUserID = rb.LoadUpperUser_FromUserID(cntx, nent);
                }

                if (joins.CurrentRef == null)
                {
                    // Both user navigations join the Users set on ID, but their different
                    // MemberRef keys give FromUserID and ToUserID separate join nodes and paths,
                    // so the two user rows do not collide.
                    ofk = joins.RefRoots.Where(d => d.MemberRef == "_User_FromUserID_").SingleOrDefault();
                    if (ofk == null)
                    {
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "FromUserID" },
                            MemberRef = "_User_FromUserID_"
                        };

                        joins.RefRoots.Add(ofk);
                    }
                }
                else
                {
                    ofk = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_FromUserID_").SingleOrDefault();
                    if (ofk == null)
                    {
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "FromUserID" },
                            MemberRef = "_User_FromUserID_"
                        };

                        joins.CurrentRef.ChildRefs.Add(ofk);
                        ofk.ParentRef = joins.CurrentRef;
                    }
                }

                orgref = joins.CurrentRef;
                joins.CurrentRef = ofk;
                ofk.SetRef = (IJointSet)rb;

                sqlexpr.CurrentPath = ofk.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                _User_FromUserID.ToSql(cntx, rspecs, sqlexpr, joins, nent != null ? nent.User_FromUserID : null, translatestr, out loprndstr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_FromUserID", null), loprndstr) : "";

                // Restores the join position saved before the from-user join.
                joins.CurrentRef = orgref;
            }
            else
            if (_User_ToUserID != null)
            {
				// Same steps again for the to-user navigation, joining Users.ID to
				// UserAssociations.ToUserID.
				joins.UniqueRequired = false;
				mpb = (cntx.CurrentDBContext as MembershipPlusRepoBase);
                UserAssociationRepoBase rb = mpb.CreateUserAssociationRepo();
                UserAssociation nent = entity as UserAssociation;
                if (nent != null)
                {
                    if (nent.User_ToUserID == null)
                        nent.User_ToUserID = rb.LoadUpperUser_ToUserID(cntx, nent);
                }

                if (joins.CurrentRef == null)
                {
                    // Looked up by the key "_User_ToUserID_", kept apart from the from-user join
                    // node.
                    ofk = joins.RefRoots.Where(d => d.MemberRef == "_User_ToUserID_").SingleOrDefault();
                    if (ofk == null)
                    {
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "ToUserID" },
                            MemberRef = "_User_ToUserID_"
                        };

                        joins.RefRoots.Add(ofk);
                    }
                }
                else
                {
                    ofk = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_User_ToUserID_").SingleOrDefault();
                    if (ofk == null)
                    {
                        ofk = new SetRefInfo()
                        {
                            // Join
                            JointSetPath_ = rspecs.mapSchema("dbo"),
                            JointSetName_ = "Users",
                            JointKeys_ = new String[] { "ID" },
                            CurrSetPath_ = rspecs.mapSchema("dbo"),
                            CurrSetName_ = "UserAssociations",
                            CurrKeys_ = new String[] { "ToUserID" },
                            MemberRef = "_User_ToUserID_"
                        };

                        joins.CurrentRef.ChildRefs.Add(ofk);
                        ofk.ParentRef = joins.CurrentRef;
                    }
                }

                orgref = joins.CurrentRef;
                joins.CurrentRef = ofk;
                ofk.SetRef = (IJointSet)rb;

                sqlexpr.CurrentPath = ofk.GetRefPath("_") + ".";
                sqlexpr.PathAppended = true;

                _User_ToUserID.ToSql(cntx, rspecs, sqlexpr, joins, nent != null ? nent.User_ToUserID : null, translatestr, out loprndstr);
                expr = translatestr ? String.Format(StringResources.MemberAccessFmt, LexicContext.TranslateResource("User_ToUserID", null), loprndstr) : "";

                // Restores the join position; after that, control leaves without reaching the base
                // translation.
                joins.CurrentRef = orgref;
            }
            else
                base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }
    }
}
