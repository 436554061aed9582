/*
 * Lists the SignalRMessage members a query filter may test. When a filter reaches through the
 * optional Application_Ref, it turns that filter into a null-guarded LINQ expression or an SQL
 * join. The constructor builds the options, including an object predicate on Application_Ref
 * itself that is keyed by ApplicationID. GetFilter creates the nested Application_Filter on first
 * use of "Application_Ref.", and from then on ChainTrans and SqlChainTrans take the member-access
 * path instead of deferring to FilterExpr. SqlChainTrans records the join in the shared SetRefTree
 * and puts its CurrentRef back after the child has written its SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class SignalRMessageFilter : FilterExpr
    {
        public SignalRMessageFilter() : this(false)
        {
        }

        /// <summary>
        /// Full option list, served by Options except after a unary operator.
        /// </summary>
        private List<PredicateMap> _options = null;
		
        private Application_Filter __Application_Ref = null;
        /// <summary>
        /// Nested filter on the referenced Application_; it is null until GetFilter creates it,
        /// which switches both translation methods into member-access mode.
        /// </summary>
        protected Application_Filter _Application_Ref
        {
            get { return __Application_Ref; }
            set { __Application_Ref = value; }
        }

        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts true leaves "(" and "!" out of both lists, so _alterOptions stays empty.
        /// </summary>
        public SignalRMessageFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(SignalRMessage);
					 
				PredicateMap m;
				NumericPredicate np;
				StringPredicate sp;
				ObjectPredicate op;
						np = new NumericPredicate("dbo", "SignalRMessages",  
							typeof(SignalRMessage), typeof(Int64), 
							"ID", "ID", false, false,
							(string v) => { return Int64.Parse(v); });
						np.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRMessages", "ID", "ID", np);
						_options.Add(m);
          
						// TimeStamp is filtered as a plain Int64 parsed from text, e.g. "1700"
						// gives 1700L.
						np = new NumericPredicate("dbo", "SignalRMessages",  
							typeof(SignalRMessage), typeof(Int64), 
							"TimeStamp", "TimeStamp", false, false,
							(string v) => { return Int64.Parse(v); });
						np.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRMessages", "TimeStamp", "TimeStamp", np);
						_options.Add(m);
          
						// ApplicationID is tagged GUID and mapped to a nullable uniqueidentifier
						// column, so a message may have no application.
						sp = new StringPredicate("dbo", "SignalRMessages",  
							typeof(SignalRMessage), typeof(string), 
							"ApplicationID", "ApplicationID", true, false);
						sp.xType_ = "GUID";
						sp.dbType_ = "UniqueIdentifier NULL";
						sp.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRMessages", "ApplicationID", "ApplicationID", sp);
						_options.Add(m);
          
            // Two entries cover the reference. "Application_Ref." opens a nested filter on the
            // parent's columns, while the ObjectPredicate below tests the Application_Ref value as
            // a whole, linked through ApplicationID.
            m = new PredicateMap("dbo", "SignalRMessages", "Application_RefDot", "Application_Ref.", null);
            _options.Add(m);
						op = new ObjectPredicate("dbo", "SignalRMessages",  
							typeof(SignalRMessage), typeof(Application_), 
							"Application_Ref", "Application_Ref", "ApplicationID", "ApplicationID", true, false);
						op.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRMessages", "Application_Ref", "Application_Ref", op);
						_options.Add(m);
          
            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRMessages", "", "(", null);
                m.Description = "Sub-expression";
                _options.Add(m);
            }

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRMessages", "", "!", null);
                m.Description = "Not";
                _options.Add(m);
            }

            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRMessages", "", "(", null);
                m.Description = "Sub-expression";
                _alterOptions.Add(m);
            }
            MemberAccess = MemberOpts;
        }

        public override IExpressionNode CreateNew()
        {
            return new SignalRMessageFilter() { EOF = this.EOF };
        }

        public override FilterExpr CreateNew(bool host)
        {
            return new SignalRMessageFilter() { IsHost = host, EOF = this.EOF };
        }

        public override List<PredicateMap> Options
        {
            get
            {
                if (childUop != null || (Uop != null && !IsGroup))
                    return _alterOptions;
                return _options;
            }
        }
		
        public override bool IsParentAccess(string Lead)
        {
            switch (Lead)
            {
                case "Application_Ref.":
					return true;
            }
			return false;
        }

        public override IExpressionNode GetFilter(string Lead)
        {
            switch (Lead)
            {
                case "Application_Ref.":
					// Created once, then reused for later "Application_Ref." leads.
					if (_Application_Ref == null) {
						_Application_Ref = new Application_Filter(true);
                 		_Application_Ref.OutterExpr = this;
					}
					return _Application_Ref;
            }
            return null;

        }
        
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
			if (_Application_Ref != null) {
			
				string childexpr;
				if ( p != null)
					p = Expression.PropertyOrField(p, "Application_Ref");
				// Yields d.Application_Ref != null && child(d.Application_Ref). AndAlso
				// short-circuits, so for a message with no application the child is never
				// evaluated and the result is false.
				Expression ox = Expression.NotEqual(Expression.PropertyOrField(d, "Application_Ref"), Expression.Constant(null));
				ox = Expression.AndAlso(
					(Expression)ox,
					_Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out childexpr)
					);
				strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), childexpr) : "";
				return ox;
			} else
			return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
			if (_Application_Ref != null) {
				
				// A message joins to at most one Applications row, so the join does not duplicate
				// rows and uniqueness is not requested.
				joins.UniqueRequired = false;
				var populm = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateSignalRMessageRepo();
				
				if (entity != null) {
					SignalRMessage e = entity as SignalRMessage;
					if (e != null) {
						// The parent is loaded only when ApplicationID is set and the reference is
						// not yet loaded. With a null ApplicationID no load is tried, so the child
						// ToSql may get a null entity.
						if (e.ApplicationID != null && e.Application_Ref == null)
							e.Application_Ref = populm.LoadUpperApplication_Ref(cntx, e);
					}
				}
				SetRefInfo sri;
				
				// Reuses the "_Application_Ref_" join at this level or adds one linking
				// Applications.ID to SignalRMessages.ApplicationID, under the root or as a child
				// of CurrentRef.
				if (joins.CurrentRef == null) {
					sri = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
					if (sri == null) {
						sri = new SetRefInfo();
						sri.JointSetPath_ = rspecs.mapSchema("dbo");
						sri.JointSetName_ = "Applications";
						sri.JointKeys_ = new string[] { "ID" };
						sri.CurrSetPath_ = rspecs.mapSchema("dbo");
						sri.CurrSetName_ = "SignalRMessages";
						sri.CurrKeys_ = new string[] { "ApplicationID" };
						sri.MemberRef = "_Application_Ref_";
						joins.RefRoots.Add(sri);
					}
				} else {
					sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
					if (sri == null) {
						sri = new SetRefInfo();
						sri.JointSetPath_ = rspecs.mapSchema("dbo");
						sri.JointSetName_ = "Applications";
						sri.JointKeys_ = new string[] { "ID" };
						sri.CurrSetPath_ = rspecs.mapSchema("dbo");
						sri.CurrSetName_ = "SignalRMessages";
						sri.CurrKeys_ = new string[] { "ApplicationID" };
						sri.MemberRef = "_Application_Ref_";
						joins.CurrentRef.ChildRefs.Add(sri);
						sri.ParentRef = joins.CurrentRef;
					}
				}
				// CurrentRef points at this join while the child writes its SQL, so nested joins
				// hang under it. It is restored afterwards for sibling predicates.
				SetRefInfo orisri = joins.CurrentRef;
				joins.CurrentRef = sri;
				
				sri.SetRef = populm;
				
				
					// Child column names are prefixed with this join's path, its refs joined by
					// "_", followed by a dot.
					sqlexpr.CurrentPath = sri.GetRefPath("_") + ".";
					sqlexpr.PathAppended = true;
				
				string childexpr;
				
				_Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, entity != null ? ((SignalRMessage)entity).Application_Ref : null, translatestr, out childexpr);
				expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), childexpr) : "";
				
				joins.CurrentRef = orisri;
				
				} else 
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }

    }
}
