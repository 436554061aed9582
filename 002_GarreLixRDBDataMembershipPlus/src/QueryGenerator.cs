/*
 * Holds the state that sort nodes share while building expressions, the lambda parameter p, the
 * member chain Accessor and the text prefix Path, and turns sort state into parser text.
 * GetSeqFilterExpression walks the Sorter's forward path for one item and writes a filter that
 * selects the items coming after it in that order, as in keyset paging, with leftover key columns
 * as the last tie breaker. ParseBlock feeds a code string through parser nodes with the global
 * edit mode set to block parsing. Subclasses supply entity values as text and copies of
 * themselves.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract class QueryGenerator
    {
        public abstract string SetTypeID { get; }
        public abstract string ParentSetTypeID { get; }

        /// <summary>
        /// Set by sort nodes during Append: p is the lambda parameter and Accessor the member chain
        /// built so far; both stay null until a node sets them.
        /// </summary>
        public ParameterExpression p = null;
        public Expression Accessor = null;
        public string Path = "";

        private SortToken oe;
        public SortToken Sorter
        {
            get { return oe; }
            set { oe = value; }
        }

        /// <summary>
        /// Returns null with suc false when any value lookup fails. Example with an empty
        /// Provider.Path, no entity steps and no keys left: sorting by A ascending then B
        /// descending, for an item with A=1 and B=2, gives A &gt; 1 || A == 1 &amp;&amp; B &lt; 2.
        /// </summary>
        protected string GetSeqFilterExpression(CallContext cntx, object item, string[] Keys, out bool suc)
        {
            bool nullable;
            suc = true;
            var result = "";
            var fwdPath = Sorter.ForwardPath;

            // Keys already in the sort order are dropped later, so only the remaining ones break
            // ties.
            var excl = fwdPath.Where(d => Keys.Contains(d.Name)).Select(d => d.Name).ToArray();

            // Iterate through the sort options
            //
            for (int i = 0; i < fwdPath.Length; i++)
            {
                var j = 0;
                var na = false;
                // j reports how many following tokens belong to this value's entity path; na
                // selects whether the index then advances by j or past the run of entity-access
                // tokens.
                var val = fwdPath[i].Provider.GetEntityProperty(cntx, item, fwdPath[i], ref j, ref na, out nullable, out suc);

                if (!suc)
                    return null;

                string path;

		// Joins the names of tokens i to i+j with dots, for example UserRef then Username gives
		// UserRef.Username; a later CurrTableSortBase token clears the path, and one at the start
		// is replaced by the next name.
		if (j > 0)
		{
		    path = fwdPath[i].Name;
		    for (int k = 0; k < j; k++)
		    {
			path =
			    fwdPath[i + k + 1].Node is CurrTableSortBase ? 
				"" :
				(path == "" || fwdPath[i].Node is CurrTableSortBase ? 
				    fwdPath[i + k + 1].Name :
				    path + "." + fwdPath[i + k + 1].Name);
		    }
		}
		else
		    path = fwdPath[i].Provider.Path + fwdPath[i].Name;

                var currorop = "";
                // Bool columns use != because only one value lies beyond the current one; the
                // token at i+j decides direction and nullability.
                var cmp = fwdPath[i+j].IsBool ? " != " : (fwdPath[i+j].Ascending ? " > " : " < ");
                var prefixStart = result.Length;

                // Construct a forward path for equal valued properties.
                //
                for (int m = 0; m < i; m++)
                {
                    // Every earlier sort value must equal the item's, so this clause only decides
                    // ties on them; a null value is matched with is null.
                    var k = 0;
                    var na2 = false;
                    var val2 = fwdPath[m].Provider.GetEntityProperty(cntx, item, fwdPath[m], ref k, ref na2, out nullable, out suc);

                    if (!suc)
                        return null;

                    string path2;

		    if (k > 0)
		    {
			path2 = fwdPath[m].Name;
			for (int n = 0; n < k; n++)
			{
			    path2 =
				fwdPath[m + n + 1].Node is CurrTableSortBase ? 
				    "" :
				    (path2 == "" || fwdPath[m].Node is CurrTableSortBase ? 
					fwdPath[m + n + 1].Name :
					path2 + "." + fwdPath[m + n + 1].Name);
			}
		    }
		    else
		        path2 = fwdPath[m].Provider.Path + fwdPath[m].Name;

                    if (!fwdPath[m + k].IsNullable)
                        result = result + path2 + " == " + val2 + " && ";
                    else
                    {
                        if (val2 == "null")
                            result = result + path2 + " is null && ";
                        else
                            result = result + path2 + " == " + val2 + " && ";
                    }

                    if (na2)
                        m += k;
                    else
                    {
                        int n = 0;
                        while (m + n < fwdPath.Length && fwdPath[m + n].IsEntityAccess)
                            n++;
                        m += n;
                    }
                }

		var addcol = "";

		// For an ascending bool only true comes after false, so the clause also requires path ==
		// true, or path == false when descending.
		if (fwdPath[i+j].IsBool) 
		    addcol = " && " + (fwdPath[i + j].Ascending ? path + " == true " : path + " == false ");

                if (!fwdPath[i+j].IsNullable)
	            currorop = currorop + path + cmp + val + addcol + " || ";
                else
		{
	            // Nulls sort before all values: after a null going up, any non-null follows; going
	            // down nothing follows, so this clause and its equality prefix are removed.
	            if (val == "null")
		    {
		        if (fwdPath[i+j].Ascending) //When "isnull", value comes last
	                    currorop = currorop + path + " is not null || ";
	            	else
			    result = result.Substring(0, prefixStart);
		    }
		    else
		    {
                        // With a value, ascending excludes nulls, while descending admits them
                        // because they follow every value.
                        if (fwdPath[i + j].Ascending)
		            currorop = currorop + path + " is not null && " + path + cmp + val + addcol + " || ";
                        else
		            currorop = currorop + "( " + path + " is null || " + path + cmp + val + addcol + " ) || ";
		    }
		}

                result += currorop;

                // Skips the tokens already folded into the path, so the loop's i++ lands on the
                // next sort property.
                if (na)
                    i += j;
                else
                {
                    int k = 0;
                    while (i + k < fwdPath.Length && fwdPath[i + k].IsEntityAccess)
                        k++;
                    i += k;
                }
                
            }

            if (excl.Length > 0)
                Keys = Keys.Where(d => !excl.Contains(d)).ToArray();

            // With keys left, equalities for all sort values are put before a lexicographic key
            // chain such as ( K1 > 5 || K1 == 5 && K2 > 9 ) in the Sorter's direction; without
            // keys, the trailing || of the last clause is trimmed.
            if (Keys.Length > 0)
            {
                for (int i = 0; i < fwdPath.Length; i++)
                {
                    var j = 0;
                    var na = false;
                    var val = fwdPath[i].Provider.GetEntityProperty(cntx, item, fwdPath[i], ref j, ref na, out nullable, out suc);

                    if (!suc)
                        return null;

                    string path;

		    if (j > 0)
		    {
			path = fwdPath[i].Name;
			for (int k = 0; k < j; k++)
			{
			    path =
				fwdPath[i + k + 1].Node is CurrTableSortBase ?  
				    "" :
				    (path == "" || fwdPath[i].Node is CurrTableSortBase ? 
					fwdPath[i + k + 1].Name :
					path + "." + fwdPath[i + k + 1].Name);
			}
		    }
		    else
		        path = fwdPath[i].Provider.Path + fwdPath[i].Name;

		    if (!fwdPath[i + j].IsNullable)
                        result = result + path + " == " + val + " && ";
		    else
		    {
		        if (val == "null")
			    result = result + path + " is null && ";
		        else
			    result = result + path + " == " + val + " && ";
		    }

                    if (na)
                        i += j;
                    else
                    {
                        int k = 0;
                        while (i + k < fwdPath.Length && fwdPath[i + k].IsEntityAccess)
                            k++;
                        i += k;
                    }
                }
            
                if (Keys.Length > 1)
                    result += "( ";

                for (int i = 0; i < Keys.Length; i++)
                {
                    var j = 0;
                    var na = false;

                    var cmp = Sorter.Ascending ? " > " : " < ";

                    for (int k = 0; k < i; k++)
                    {
                        result = result + Keys[k] + " == " + GetEntityProperty(cntx, item, Keys[k], ref j, ref na, out nullable, out suc) + " && ";

                        if (!suc)
                            return null;
                    }

                    result = result + Keys[i] + cmp + GetEntityProperty(cntx, item, Keys[i], ref j, ref na, out nullable, out suc);

                    if (!suc)
                        return null;

                    if (i < Keys.Length - 1)
                        result += " || ";
                }

                if (Keys.Length > 1)
                    result += " )";
            }
            else
                result = result.TrimEnd(" |".ToCharArray());

            return result;
        }

        /// <summary>
        /// Each ParseExpr call starts where the previous tokens ended and continues from the node
        /// the last token points to, until the text ends or no node remains. Returns null if a
        /// piece fails, the last token's node otherwise, or parser itself if nothing was parsed.
        /// </summary>
        public IExpressionNode ParseBlock(IExpressionNode parser, string code)
        {
            IExpressionNode orig = parser;
            IExpressionNode orig2 = parser;
            var textTokens = new List<TextToken>();
            List<TextToken> tmpTokens = null;
            var eof = new EOFTextToken();
            (parser as FilterExpr).EOF = eof;
            int intPos = 0, tpos = 0;
            int sl;

            LexicContext.SkipSpace(0, code, null, ref tpos);

            intPos += tpos;

            TextToken.EditModeType oldEditMode = TextToken.EditMode;
            // EditMode is static, so the old mode is restored in finally even when parsing throws;
            // the catch rethrows the original exception.
            TextToken.EditMode = TextToken.EditModeType.BlockParsing;
            try
            {
                while (intPos < code.Length && orig != null)
                {
                    if (!orig.ParseExpr(intPos, code, eof, out tpos, out tmpTokens, out sl))
                        return null;

                    textTokens.AddRange(tmpTokens);

                    intPos = tmpTokens[tmpTokens.Count - 1].Pos + tpos;

                    orig = tmpTokens[tmpTokens.Count - 1].ExprNode;
                }

                if (textTokens.Count > 0)
                    return textTokens[textTokens.Count - 1].ExprNode;
                else
                    return parser;
            }
            catch (Exception e)
            {
                string msg = "";
                for (; e != null; e = e.InnerException)
                {
                    msg += "Exception: " + e.GetType().Name + "\r\n";
                    msg += e.Message + "\r\n";
                    msg += e.StackTrace + "\r\n";
                }
                throw;
            }
            finally
            {
                TextToken.EditMode = oldEditMode;
            }
        }

        public abstract IExpressionNode CreateParser();

        /// <summary>
        /// Implementations return a property value as expression text, with the text null for a
        /// null value; steps and term drive the index skipping in GetSeqFilterExpression.
        /// </summary>
        public abstract string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc);
        public abstract string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc);
        public abstract string GetEntityProperty(CallContext cntx, object item, SortToken Node, bool Prefix, ref int steps, ref bool term, out bool expr, out bool suc);

        public abstract QueryGenerator CreateCopy();
    }
}
