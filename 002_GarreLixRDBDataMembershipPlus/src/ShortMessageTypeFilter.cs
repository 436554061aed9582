/*
 * Lists the ShortMessageType members a query filter may test. When a filter reaches into a type's
 * ShortMessage collection, it turns that filter into either a LINQ expression or an SQL join. The
 * constructor fills the option lists that Options serves to the caller. GetFilter creates the
 * nested ShortMessageFilter the first time the "ShortMessage." lead is chosen; from then on
 * ChainTrans and SqlChainTrans take the member-access branch instead of deferring to FilterExpr.
 * In SQL mode a shared SetRefTree holds the join state, and its CurrentRef is switched to this
 * join while the child writes its SQL, then set back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class ShortMessageTypeFilter : FilterExpr
    {
        public ShortMessageTypeFilter() : this(false)
        {
        }

        /// <summary>
        /// Full option list for a fresh node, built once in the constructor and returned by Options
        /// unless a unary operator is pending.
        /// </summary>
        private List<PredicateMap> _options = null;
		
        private ShortMessageFilter __ShortMessage = null;
        /// <summary>
        /// Nested filter on the ShortMessage collection, null until GetFilter("ShortMessage.")
        /// runs; once it is non-null, ChainTrans and SqlChainTrans switch into member-access mode.
        /// </summary>
        protected ShortMessageFilter _ShortMessage
        {
            get { return __ShortMessage; }
            set { __ShortMessage = value; }
        }

        protected Type EntityType = null;

        /// <summary>
        /// MemberOpts true is for a filter nested under another entity's member access: the "(" and
        /// "!" entries are left out of both lists, so _alterOptions ends up empty.
        /// </summary>
        public ShortMessageTypeFilter(bool MemberOpts)
        {
            _options = new List<PredicateMap>();
            EntityType = typeof(ShortMessageType);
					 
				PredicateMap m;
				NumericPredicate np;
				StringPredicate sp;

						// The lambda turns entered text into the column's CLR type, e.g. "42"
						// gives Int32 42; Int32.Parse throws on text that is not an integer.
						np = new NumericPredicate("dbo", "ShortMessageTypes",  
							typeof(ShortMessageType), typeof(Int32), 
							"ID", "ID", false, false,
							(string v) => { return Int32.Parse(v); });
						np.Parent_ = this;
          				m = new PredicateMap("dbo", "ShortMessageTypes", "ID", "ID", np);
						_options.Add(m);
          
						sp = new StringPredicate("dbo", "ShortMessageTypes",  
							typeof(ShortMessageType), typeof(string), 
							"TypeName", "TypeName", false, false);
						sp.xType_ = "String";
						sp.dbType_ = "NVarChar";
						sp.Parent_ = this;
          				m = new PredicateMap("dbo", "ShortMessageTypes", "TypeName", "TypeName", sp);
						_options.Add(m);
          
						sp = new StringPredicate("dbo", "ShortMessageTypes",  
							typeof(ShortMessageType), typeof(string), 
							"TypeLabel", "TypeLabel", true, false);
						sp.xType_ = "String";
						sp.dbType_ = "NVarChar";
						sp.Parent_ = this;
          				m = new PredicateMap("dbo", "ShortMessageTypes", "TypeLabel", "TypeLabel", sp);
						_options.Add(m);
          
            // A null predicate marks a navigation lead rather than a column test; choosing
            // "ShortMessage." leads on to GetFilter and a nested filter.
            m = new PredicateMap("dbo", "ShortMessageTypes", "ShortMessageDot", "ShortMessage.", null);
            _options.Add(m);
            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "ShortMessageTypes", "", "(", null);
                m.Description = "Sub-expression";
                _options.Add(m);
            }

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "ShortMessageTypes", "", "!", null);
                m.Description = "Not";
                _options.Add(m);
            }

            // Options offered once a unary operator is in play; it holds only "(" for a top-level
            // filter and nothing for a member-access one.
            _alterOptions = new List<PredicateMap>();

            if (!MemberOpts)
            {
                m = new PredicateMap("dbo", "ShortMessageTypes", "", "(", null);
                m.Description = "Sub-expression";
                _alterOptions.Add(m);
            }
            MemberAccess = MemberOpts;
        }

        public override IExpressionNode CreateNew()
        {
            return new ShortMessageTypeFilter() { EOF = this.EOF };
        }

        public override FilterExpr CreateNew(bool host)
        {
            return new ShortMessageTypeFilter() { IsHost = host, EOF = this.EOF };
        }

        public override List<PredicateMap> Options
        {
            get
            {
                // Example: after "!" is picked on a non-group node Uop is set, so the next choice
                // is limited to "(" from _alterOptions; otherwise the full list applies.
                if (childUop != null || (Uop != null && !IsGroup))
                    return _alterOptions;
                return _options;
            }
        }
		
        public override bool IsParentAccess(string Lead)
        {
            switch (Lead)
            {
                case "ShortMessage.":
					return true;
            }
			return false;
        }

        /// <summary>
        /// Reuses the cached nested filter, so repeated uses of the same lead refine one child
        /// expression; any other lead yields null.
        /// </summary>
        public override IExpressionNode GetFilter(string Lead)
        {
            switch (Lead)
            {
                case "ShortMessage.":
					if (_ShortMessage == null) {
						_ShortMessage = new ShortMessageFilter(true);
                 		_ShortMessage.OutterExpr = this;
					}
					return _ShortMessage;
            }
            return null;

        }
        
        public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
        {
			// Builds d.ShortMessageEnum.Any(x => child(x)), taking the collection from p instead
			// when p is given; with no nested filter the base class handles plain predicates.
			if (_ShortMessage != null) {
			

				if ( p != null)
					p = Expression.PropertyOrField(p, "ShortMessageEnum");
				var obj = Expression.PropertyOrField(d, "ShortMessageEnum");
				// The Any overload must match the collection: an IQueryable source gets
				// Queryable.Any so the query provider can translate it, other collections get
				// Enumerable.Any. The test looks at the property reached from d even when p
				// supplies the source.
				bool useIQueryable = (from t in obj.Type.GetInterfaces() where t.Name == "IQueryable" select t).Any();
				
				string childexpr;
                ParameterExpression par = Expression.Parameter(typeof(ShortMessage), "x");
                Expression nestedExpr = _ShortMessage.Output(par, null, translatestr, out childexpr);
				LambdaExpression lx = Expression.Lambda<Func<ShortMessage, bool>>(nestedExpr, new ParameterExpression[] { par });
				
                Expression obj1 = p == null ? obj : p;
				MethodInfo m;
				if (!useIQueryable) {
					// Among Enumerable's Any overloads only one takes two parameters shaped
					// IEnumerable<T> and Func<T,bool>, so Single finds exactly one, which is then
					// closed over ShortMessage.
					var methods = typeof(Enumerable).GetMethods();
					m = (from m1 in methods
								 where m1.Name == "Any"
								 && m1.GetParameters().Length == 2
								 && m1.IsGenericMethod
								 && m1.GetParameters()[0].ParameterType.IsGenericType
								 && m1.GetParameters()[1].ParameterType.IsGenericType 
								 && m1.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
								 && m1.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)
								 select m1).Single().MakeGenericMethod(new Type[] {typeof(ShortMessage)});
				} else {
					var methods = typeof(Queryable).GetMethods();
					m = (from m1 in methods
								 where m1.Name == "Any"
								 && m1.GetParameters().Length == 2
								 && m1.IsGenericMethod
								 && m1.GetParameters()[0].ParameterType.IsGenericType
								 && m1.GetParameters()[1].ParameterType.IsGenericType 
								 && m1.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IQueryable<>)
								 && m1.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)
								 select m1).Single().MakeGenericMethod(new Type[] {typeof(ShortMessage)});
				}
                MethodCallExpression mx = Expression.Call(null, m, new Expression[] { obj1, lx });
				// strexpr is formatted only when translatestr is set, wrapping the child's
				// readable text in the member-access pattern; otherwise it is empty.
				strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), childexpr) : "";
                return mx;
			} else
			return base.ChainTrans(d, p, translatestr, out strexpr);
        }

        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
        {
			if (_ShortMessage != null) {
				
				// A type row joined to its ShortMessages rows can appear once per message, so the
				// query is marked as needing unique results.
				joins.UniqueRequired = true;
				var shortMessageTypeRepo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageTypeRepo();
				
				// A ShortMessageType entity has its ShortMessages collection set to null; the
				// child ToSql below is given null as its entity.
				if (entity != null) {
					if (entity is ShortMessageType) {
						((ShortMessageType)entity).ShortMessages = null;
					}
					
				}
				SetRefInfo sri;
				
				// With no current ref the join hangs from the tree root, otherwise under the
				// current ref. Either way an existing "_ShortMessage_" entry is reused, so the
				// join is added at most once per level; it links ShortMessages.TypeID to
				// ShortMessageTypes.ID.
				if (joins.CurrentRef == null) {
					sri = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
					if (sri == null) {
						sri = new SetRefInfo();
						sri.JointSetPath_ = rspecs.mapSchema("dbo");
						sri.JointSetName_ = "ShortMessages";
						sri.JointKeys_ = new string[] { "TypeID" };
						sri.CurrSetPath_ = rspecs.mapSchema("dbo");
						sri.CurrSetName_ = "ShortMessageTypes";
						sri.CurrKeys_ = new string[] { "ID" };
						sri.MemberRef = "_ShortMessage_";
						joins.RefRoots.Add(sri);
					}
				} else {
					sri = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessage_").SingleOrDefault();
					if (sri == null) {
						sri = new SetRefInfo();
						sri.JointSetPath_ = rspecs.mapSchema("dbo");
						sri.JointSetName_ = "ShortMessages";
						sri.JointKeys_ = new string[] { "TypeID" };
						sri.CurrSetPath_ = rspecs.mapSchema("dbo");
						sri.CurrSetName_ = "ShortMessageTypes";
						sri.CurrKeys_ = new string[] { "ID" };
						sri.MemberRef = "_ShortMessage_";
						joins.CurrentRef.ChildRefs.Add(sri);
						sri.ParentRef = joins.CurrentRef;
					}
				}
				// CurrentRef points at this join while the child writes its SQL, so the child's
				// joins nest under it. It is set back afterwards so later sibling predicates
				// resolve against the outer level.
				SetRefInfo savedRef = joins.CurrentRef;
				joins.CurrentRef = sri;
				
				sri.SetRef = shortMessageTypeRepo;
				
				
					// Column names from the child are prefixed with this join's path, its ref
					// names joined by "_", followed by a dot.
					sqlexpr.CurrentPath = sri.GetRefPath("_") + ".";
					sqlexpr.PathAppended = true;
				
				string childexpr;
				
				_ShortMessage.ToSql(cntx, rspecs, sqlexpr, joins, null, translatestr, out childexpr);
				expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessage"), childexpr) : "";
				
				joins.CurrentRef = savedRef;
				
				} else 
				base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
        }

    }
}
