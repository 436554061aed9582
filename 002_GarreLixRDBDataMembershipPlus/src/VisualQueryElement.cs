/*
 * Filter elements form a left-to-right chain with operators between them. Assigning an element's
 * LeftQOp points that operator's RightNode_ back at the element, and assigning RightQOp points the
 * operator's LeftNode_ back at it. This keeps each link readable from both sides.
 * VisualExpressionGroup walks such a chain from its first element to build a parenthesised filter
 * string.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract class VisualQueryElement
    {

        public VisualQueryOperator LeftQOp
        {
            get { return _leftQOp; }
            set
            {
                // Reassigning the same operator does nothing. Assigning a different one, or null,
                // leaves the old operator's back link in place.
                if (_leftQOp != value)
                {
                    _leftQOp = value;
                    if (_leftQOp != null) _leftQOp.RightNode_ = this;
                }
            }
        }
        VisualQueryOperator _leftQOp;

        public VisualQueryOperator RightQOp
        {
            get { return _rightQOp; }
            set
            {
                if (_rightQOp != value)
                {
                    _rightQOp = value;
                    if (_rightQOp != null) _rightQOp.LeftNode_ = this;
                }
            }
        }
        VisualQueryOperator _rightQOp;
        /// <summary>
        /// Each concrete element supplies its own text; groups nest by calling this on their
        /// members.
        /// </summary>
        public abstract string FilterExpression { get; }
    }


    [System.Runtime.Serialization.DataContractAttribute()]
    public class VisualExpressionGroup : VisualQueryElement
    {
        public VisualQueryElement LeftExprNode { get; set; }

        bool _isNegativeOpOn = false;

        public bool IsNegativeOpOn
        {
            get
            {
                return _isNegativeOpOn;
            }
            set
            {
                if (_isNegativeOpOn != value)
                {
                    _isNegativeOpOn = value;
                }
            }
        }

        /// <summary>
        /// Builds "( a op b op c )" by walking right operators from LeftExprNode until an operator,
        /// its current op or its right operand is missing, with "!" in front when negation is on.
        /// </summary>
        public override string FilterExpression
        {
            get
            {
                // An empty group yields an empty string rather than "( )".
                if (LeftExprNode == null) return "";
                else
                {
                    var v = LeftExprNode;
                    var zOp = v.RightQOp;
                    var cFilter = LeftExprNode.FilterExpression;
                    // Example: elements a and b joined by an operator whose CurrentOp.OP is X give
                    // "( a X b )". An operator with no chosen op stops the walk.
                    while (zOp != null && zOp.CurrentOp != null)
                    {
                        // RightNode_ is weak, so a collected or missing operand ends the walk.
                        v = zOp.RightNode_;
                        if (v == null) break;
                        cFilter += " " + zOp.CurrentOp.OP + " ";
                        cFilter += v.FilterExpression;
                        zOp = v.RightQOp;
                    }
                    return (this.IsNegativeOpOn ? "!" : "") + "( " + cFilter + " )";
                }

            }
        }
    }
}
