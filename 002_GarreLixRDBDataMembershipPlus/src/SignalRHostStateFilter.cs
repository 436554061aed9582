/*
 * Lists the SignalRHostState columns a query filter may test. When a filter reaches through
 * Application_Ref to the host's Application_ row, it turns the nested Application_Filter into a
 * LINQ expression or an SQL join. The constructor builds the options, and GetFilter creates the
 * nested filter the first time "Application_Ref." is picked. Once that filter exists, ChainTrans
 * and SqlChainTrans use the member-access path instead of the FilterExpr base. SqlChainTrans
 * records the join in the shared SetRefTree and restores its CurrentRef once the child has written
 * its SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class SignalRHostStateFilter : FilterExpr
    {
        public SignalRHostStateFilter() : this(false)
        {
        }

        /// <summary>
        /// Full option list, served by Options unless a unary operator is pending.
        /// </summary>
        private List<PredicateMap> _options = null;
		
        private Application_Filter __Application_Ref = null;
        /// <summary>
        /// Nested filter on the referenced Application_, null until GetFilter("Application_Ref.")
        /// creates it; its presence switches both translation methods into member-access mode.
        /// </summary>
        protected Application_Filter _Application_Ref
        {
            get { return __Application_Ref; }
            set { __Application_Ref = value; }
        }

        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts true, used for a filter nested in another's member access, drops "(" and "!"
        /// from both lists and leaves _alterOptions empty.
        /// </summary>
        public SignalRHostStateFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(SignalRHostState);
					 
				PredicateMap m;
				NumericPredicate np;
				StringPredicate sp;

						sp = new StringPredicate("dbo", "SignalRHostStates",  
							typeof(SignalRHostState), typeof(string), 
							"HostName", "HostName", false, false);
						sp.xType_ = "String";
						sp.dbType_ = "NVarChar";
						sp.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRHostStates", "HostName", "HostName", sp);
						_options.Add(m);
          
						// ApplicationID is matched through a string predicate tagged GUID and
						// mapped to a non-null uniqueidentifier column.
						sp = new StringPredicate("dbo", "SignalRHostStates",  
							typeof(SignalRHostState), typeof(string), 
							"ApplicationID", "ApplicationID", false, false);
						sp.xType_ = "GUID";
						sp.dbType_ = "UniqueIdentifier NOT NULL";
						sp.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRHostStates", "ApplicationID", "ApplicationID", sp);
						_options.Add(m);
          
						// Input text is parsed as Int64, e.g. "1200" gives 1200L; non-numeric text
						// makes Int64.Parse throw.
						np = new NumericPredicate("dbo", "SignalRHostStates",  
							typeof(SignalRHostState), typeof(Int64), 
							"LastMsgId", "LastMsgId", false, false,
							(string v) => { return Int64.Parse(v); });
						np.Parent_ = this;
          				m = new PredicateMap("dbo", "SignalRHostStates", "LastMsgId", "LastMsgId", np);
						_options.Add(m);
          
            m = new PredicateMap("dbo", "SignalRHostStates", "Application_RefDot", "Application_Ref.", null);
            _options.Add(m);
            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRHostStates", "", "(", null);
                m.Description = "Sub-expression";
                _options.Add(m);
            }

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRHostStates", "", "!", null);
                m.Description = "Not";
                _options.Add(m);
            }

            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "SignalRHostStates", "", "(", null);
                m.Description = "Sub-expression";
                _alterOptions.Add(m);
            }
            MemberAccess = MemberOpts;
        }

        public override IExpressionNode CreateNew()
        {
            return new SignalRHostStateFilter() { EOF = this.EOF };
        }

        public override FilterExpr CreateNew(bool host)
        {
            return new SignalRHostStateFilter() { IsHost = host, EOF = this.EOF };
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
					// Created once with member options and then reused, so repeated
					// "Application_Ref." leads refine one nested expression.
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
			// Applies the child filter to d.Application_Ref, and to p.Application_Ref when p is
			// given. Unlike SignalRMessageFilter, no null test is added, and ApplicationID here is
			// mapped as NOT NULL.
			if (_Application_Ref != null) {
				string childexpr;
				if ( p != null)
					p = Expression.PropertyOrField(p, "Application_Ref");
				Expression ox = _Application_Ref.Output(Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out childexpr);
				strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), childexpr) : "";
				return ox;
			} else
			return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
			if (_Application_Ref != null) {
				
				// Each host state row joins to one Applications row through ApplicationID, so the
				// join does not multiply rows and uniqueness is not requested.
				joins.UniqueRequired = false;
				var populm = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateSignalRHostStateRepo();
				
				// A SignalRHostState entity whose Application_Ref is not loaded gets it from the
				// repository, so the child ToSql receives the parent entity.
				if (entity != null) {
					SignalRHostState e = entity as SignalRHostState;
					if (e != null) {
						if (e.Application_Ref == null)
							e.Application_Ref = populm.LoadUpperApplication_Ref(cntx, e);
					}
				}
				SetRefInfo sri;
				
				// Reuses the "_Application_Ref_" join at the current level or adds one linking
				// Applications.ID to SignalRHostStates.ApplicationID. It goes at the root when
				// CurrentRef is null, otherwise it becomes a child with its ParentRef set.
				if (joins.CurrentRef == null) {
					sri = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
					if (sri == null) {
						sri = new SetRefInfo();
						sri.JointSetPath_ = rspecs.mapSchema("dbo");
						sri.JointSetName_ = "Applications";
						sri.JointKeys_ = new string[] { "ID" };
						sri.CurrSetPath_ = rspecs.mapSchema("dbo");
						sri.CurrSetName_ = "SignalRHostStates";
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
						sri.CurrSetName_ = "SignalRHostStates";
						sri.CurrKeys_ = new string[] { "ApplicationID" };
						sri.MemberRef = "_Application_Ref_";
						joins.CurrentRef.ChildRefs.Add(sri);
						sri.ParentRef = joins.CurrentRef;
					}
				}
				// Saved so CurrentRef can be put back after the child writes its SQL; meanwhile
				// the child's own joins nest under sri.
				SetRefInfo orisri = joins.CurrentRef;
				joins.CurrentRef = sri;
				
				sri.SetRef = populm;
				
				
					// Child column names are prefixed with this join's path, its refs joined by
					// "_", followed by a dot.
					sqlexpr.CurrentPath = sri.GetRefPath("_") + ".";
					sqlexpr.PathAppended = true;
				
				string childexpr;
				
				// The child gets the entity's Application_Ref, including one loaded above when it
				// was missing.
				_Application_Ref.ToSql(cntx, rspecs, sqlexpr, joins, entity != null ? ((SignalRHostState)entity).Application_Ref : null, translatestr, out childexpr);
				expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("Application_Ref"), childexpr) : "";
				
				joins.CurrentRef = orisri;
				
				} else 
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }

    }
}
