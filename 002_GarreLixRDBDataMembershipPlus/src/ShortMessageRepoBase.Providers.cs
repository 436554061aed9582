/*
 * Query providers for sorting short messages: both classes here report ShortMessageSetDS as their
 * set and parent set type. The current-table provider accepts no filter syntax. For property
 * lookups on a sort node, it counts one step and hands the lookup to that node's current then-by;
 * a lookup by name contributes an empty string.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract partial class ShortMessageRepoBase
    {
        /// <summary>
        /// Base for providers whose set and parent set are both short messages.
        /// </summary>
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "ShortMessageSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "ShortMessageSetDS"; }  // is the same as the model type
            }
        }
        public class  CurrentTableQueryProvider: QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "ShortMessageSetDS"; }
            }
            public override string ParentSetTypeID
            {
                get { return "ShortMessageSetDS"; }  // is the same as the model type
            }
            public override IExpressionNode CreateParser()
            {
                return null;  // don't allow filter syntax!!
            }

            /// <summary>
            /// The key tokens given by GetSortOptions; CreateCopy passes this same array to the
            /// copy.
            /// </summary>
            SortToken[] _keys = null;
            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }
            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(_keys) { p = p };
            }
            /// <summary>
            /// A lookup by name yields an empty string, marks success and an expression, and counts
            /// one step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, String Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                suc = true;
                expr = true;
                steps = steps + 1;
                return "";
            }
            /// <summary>
            /// steps goes up by one here before the then-by provider adds its own, so a path
            /// through this node counts one extra step.
            /// </summary>
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }
            public override string GetEntityProperty(CallContext cntx, Object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps = steps + 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
            
        }
    }
}
