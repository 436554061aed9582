/*
 * Holds one column's search state for a visual query (bound property name, header, chosen
 * operator, typed search text and validity flags) and turns it into a textual filter expression.
 * FilterExpression picks the current or default operator and splits the search text into values
 * joined by | or & through IsCompositeValue. It then emits one comparison per value: values are
 * quoted for String columns, reformatted for DateTime columns, and range operators expand into
 * pairs of bound comparisons. ColumnTypeStr must be set before FilterExpression is read, since it
 * picks the branch yet is not a data member and so is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [DataContract]
    public class NamedSortToken : VisualQueryElement
    {
        /// <summary>
        /// Only the index of the given SortToken is kept, so item must not be null.
        /// </summary>
        public NamedSortToken(string setId,string propname,string headerStr, SortToken item) 
        {
            this.Set_ID = setId;
            this.HeaderString = headerStr;
            this.MappedPropName = propname;
			this.NamedItemIndex = item.Index_;
        }

        [DataMember]
        public string Set_ID { get; set; }


        [DataMember]
        public string HeaderString { get; private set; }


        [DataMember]
        public string MappedPropName { get; private set; }

        string _stringQueryValue = "";

        /// <summary>
        /// The setter refreshes IsSearchValueNull only when the text actually changes, so blank or
        /// whitespace text marks the value as null and FilterExpression then yields null.
        /// </summary>
        [DataMember]
        public string StringQueryValue {
            get {
                return _stringQueryValue;
            }       
            set
            {
                if (_stringQueryValue != value)
                {
                    _stringQueryValue = value;
                    IsSearchValueNull = string.IsNullOrWhiteSpace(value);
                }
            }
        }

        string _queryValueError = "";
        [DataMember]
        public string QueryValueError
        {
            get
            {
                return _queryValueError;
            }
            set
            {
                if (_queryValueError != value)
                {
                    _queryValueError = value;
                }
            }
        }

        bool _useQueryEditor = true;
        [DataMember]
        public bool UseQueryEditor
        {
            get
            {
                return _useQueryEditor;
            }
            set
            {
                if (_useQueryEditor != value)
                {
                    _useQueryEditor = value;
                }
            }
        }


        double _colHeaderWidth = 120;
        [DataMember]
        public double ColHeaderWidth
        {
            get
            {
                return _colHeaderWidth;
            }
            set
            {
                _colHeaderWidth = value;
            }
        }


        SearchBoxOpEntity[] _queryBoxOps = null;
        [DataMember]
        public SearchBoxOpEntity[] QueryBoxOps
        {
            get
            {
                return _queryBoxOps;
            }
            set
            {
                _queryBoxOps = value;
            }
        }

        SearchBoxOpEntity _currentQueryOp = null;
        [DataMember]
        public SearchBoxOpEntity CurrentQueryOp
        {
            get
            {
                return _currentQueryOp;
            }
            set
            {
                if (_currentQueryOp != value)
                {
                    _currentQueryOp = value;
                }
            }
        }

        /// <summary>
        /// Starts true, so a value counts as valid until something sets it false.
        /// </summary>
        bool _hasValidSearchValue = true;
        [DataMember]
        public bool HasValidSearchValue {
            get
            {
                return _hasValidSearchValue;
            }
            set
            {
                if (_hasValidSearchValue != value)
                    _hasValidSearchValue = value;
             }
        } 

        /// <summary>
        /// Starts true, so until StringQueryValue is set to non-blank text, FilterExpression
        /// returns null.
        /// </summary>
        bool _isSearchValueNull = true;
        [DataMember]
        public bool IsSearchValueNull
        {
            get
            {
                return _isSearchValueNull;
            }
            set
            {
                if (_isSearchValueNull != value)
                {
                    _isSearchValueNull = value;
                }
            }
        }

        [DataMember]
        public int NamedItemIndex { get; private set; }

        [DataMember]
        public bool IsItemSelected { get; set; }


        /// <summary>
        /// Picks the FilterExpression branch: "String" quotes each value, "DateTime" reformats it,
        /// and any other text inserts it as typed.
        /// </summary>
        public string ColumnTypeStr { get; set; }

        public override string FilterExpression
        {
            get
            {
                // No filter is produced for blank text, for a value flagged invalid, or for one
                // flagged null.
                if (string.IsNullOrWhiteSpace(_stringQueryValue) || !HasValidSearchValue || _isSearchValueNull) return null;
                // An explicitly chosen operator wins; otherwise the first QueryBoxOps entry
                // flagged as default is used, and with neither the column contributes no filter.
                var onop = CurrentQueryOp ?? QueryBoxOps.Where(d => d.OpIsDefault == true).Take(1).SingleOrDefault();
                if (onop == null) return null;
                string expr = "";
                if (ColumnTypeStr == "String")
                {
                    string[] vals,ops;
                    // A value containing | or & is wrapped in parentheses so its joined
                    // comparisons group as one term; keepspace true lets the last value keep its
                    // spaces inside the quotes.
                    if (IsCompositeValue(StringQueryValue, true, out vals, out ops))
                        expr += "( ";
                    for (int i = 0; i < vals.Length; i++)
                    {
                        // Negated opcodes other than != are written as a negation around the
                        // positive form, so opcode !X with value abc gives !( Prop X "abc" ).
                        if (onop.OpCode_.StartsWith("!") && onop.OpCode_ != "!=")
                        {
                            expr += ("!( "+MappedPropName + " " + onop.OpCode_.TrimStart('!')
                                 + " \"" + vals[i] + "\" )");
                        }
                        else
                        {
                            expr += MappedPropName + " " + onop.OpCode_ + " \"" + vals[i] + "\"";
                        }
                        // ops has one entry fewer than vals, so connectors fall only between
                        // values; a | b with == gives ( Prop == "a" || Prop == " b" ).
                        if (i < ops.Length)
                            expr += (" " + ops[i] + " ");
                    }
                    if (IsCompositeValue(StringQueryValue, true, out vals, out ops))
                        expr += " )";
                }
                else
                {
                    string[] vals, ops;
                    if (IsCompositeValue(StringQueryValue, false, out vals, out ops))
                        expr += "( ";
                    for (int i = 0; i < vals.Length; i++)
                    {
                        // Opcodes without "range" compare the property directly against the
                        // unquoted value.
                        if (!onop.OpCode_.Contains("range"))
                        {
                            var str = vals[i];
                            if (ColumnTypeStr == "DateTime")
                                formatDatetime(ref str);
                            expr += MappedPropName + " " + onop.OpCode_ + " " + str;
                        }
                        else
                        {
                            var rstr = vals[i];
                            // A range value must hold its two bounds separated by a comma; the
                            // last two characters of the opcode choose inclusive [ ] or exclusive
                            // ( ) ends.
                            var rangevals = rstr.Split(',');
                            if (ColumnTypeStr == "DateTime")
                            {
                                for (int ii = 0; ii < rangevals.Length; ii++)
                                    formatDatetime(ref rangevals[ii]);
                            }

                            // A negated range becomes the complement joined with ||: value 1,5
                            // with a [) opcode gives Prop >= 1 && Prop < 5, and the negated form
                            // gives ( Prop < 1 || Prop >= 5 ).
                            if (onop.OpCode_.StartsWith("!"))
                            {
                                expr += "( ";
                                if (onop.OpCode_.EndsWith("[]"))
                                {
                                    expr += MappedPropName + " < " + rangevals[0] + " || " + MappedPropName + " > "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("[)"))
                                {
                                    expr += MappedPropName + " < " + rangevals[0] + " || " + MappedPropName + " >= "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("(]"))
                                {
                                    expr += MappedPropName + " <= " + rangevals[0] + " || " + MappedPropName + " > "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("()"))
                                {
                                    expr += MappedPropName + " <= " + rangevals[0] + " || " + MappedPropName + " >= "
                                            + rangevals[1];
                                }
                                expr += " )";
                            }
                            else
                            {
                                if (onop.OpCode_.EndsWith("[]"))
                                {
                                    expr += MappedPropName + " >= " + rangevals[0] + " && " + MappedPropName + " <= "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("[)"))
                                {
                                    expr += MappedPropName + " >= " + rangevals[0] + " && " + MappedPropName + " < "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("(]"))
                                {
                                    expr += MappedPropName + " > " + rangevals[0] + " && " + MappedPropName + " <= "
                                            + rangevals[1];
                                }
                                else if (onop.OpCode_.EndsWith("()"))
                                {
                                    expr += MappedPropName + " > " + rangevals[0] + " && " + MappedPropName + " < "
                                            + rangevals[1];
                                }
                            }
                        }

                        // Non-string values were split with keepspace false, so each one arrives
                        // trimmed before the connector is added.
                        if (i < ops.Length)
                            expr += (" " + ops[i] + " ");
                    }

                    if (IsCompositeValue(StringQueryValue, false, out vals, out ops))
                        expr += " )";
                }

                

                // Empty text is reported as null, the same as the no-filter cases above.
                return (expr == "") ? null : expr;
            }
        }

        /// <summary>
        /// Splits valstr at each | or &amp; into values and connectors, doubling each connector so
        /// | becomes || and &amp; becomes &amp;&amp;. Values before a connector are always trimmed;
        /// the last keeps its spaces only when keepspace is true. A trailing connector is dropped,
        /// so a| gives vals [a] and ops [] yet still returns true. With no connector it returns
        /// false, with valstr as the single value and no ops.
        /// </summary>
        public static bool IsCompositeValue(string valstr, bool keepspace,out string[] vals, out string[] ops)
        {
            var opIndex = valstr.IndexOfAny("|&".ToCharArray());
            if (!(opIndex == -1))
            {
                List<string> lops = new List<string>();
                List<string> lvals = new List<string>();
                while (!(opIndex == -1))
                {
                    string val = valstr.Substring(0, opIndex).Trim();
                    string op = valstr.Substring(opIndex,1);
                    op += op;

                    lops.Add(op);
                    lvals.Add(val);
                    // A connector as the final character ends the scan with nothing left over,
                    // which leaves one op per value and triggers the removal below.
                    if (opIndex < valstr.Length - 1)
                    {
                        valstr = valstr.Substring(opIndex+1);
                        if(!keepspace)
                            valstr = valstr.Trim();
                        opIndex = valstr.IndexOfAny("|&".ToCharArray());                        
                    }
                    else
                    {
                        valstr = "";
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(valstr))
                {
                    if (!keepspace)
                        lvals.Add(valstr.TrimStart());
                    else
                    {
                        lvals.Add(valstr);
                    }

                }
                else
                {
                    if (lvals.Count == lops.Count)
                        lops.RemoveAt(lops.Count - 1);
                }
                vals = lvals.ToArray();
                ops = lops.ToArray();
                return true;
            }
            else
            {
                ops = new string[0];
                vals = new string[1] { valstr };
                return false;
            }
        }


        /// <summary>
        /// Parses with DateTime.Parse under the current culture, throwing on text it cannot read,
        /// and rewrites the value as zero-padded year-month-day hour:minute:second followed by the
        /// literal suffix Ltc.
        /// </summary>
        private void formatDatetime(ref string val)
        {
            var dtm = DateTime.Parse(val);
            val = dtm.Year.ToString("D4") + "-" + dtm.Month.ToString("D2") + "-" + dtm.Day.ToString("D2") + " " +
                  dtm.Hour.ToString("D2") + ":" + dtm.Minute.ToString("D2") + ":" + dtm.Second.ToString("D2") + " Ltc";
        }

        public static bool StopUpdateQueryChange = false;
    }
}
