/*
 * An operator joins two visual query elements. It stores the chosen op and holds both operands
 * through weak references, so it does not keep them alive. The elements' LeftQOp and RightQOp
 * setters fill these links in.
 */
using System;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class VisualQueryOperator
    {
        /// <summary>
        /// A new AndOp and a new OrOp are created on every read.
        /// </summary>
        public OperatorBase[] _Ops { get { return new OperatorBase[] { new AndOp(), new OrOp() }; } }

        public OperatorBase CurrentOp 
        {
            get;
            set;
        }

        System.WeakReference _leftNode = null;
        public VisualQueryElement LeftNode_ 
        {
            get { return _leftNode == null ? null : _leftNode.Target as VisualQueryElement; }
            // Null clears the link instead of wrapping null.
            set { _leftNode = value == null ? null : new System.WeakReference(value); }
        }

        System.WeakReference _righttNode = null;
        public VisualQueryElement RightNode_ 
        {
            get { return _righttNode == null ? null : _righttNode.Target as VisualQueryElement; }
            set { _righttNode = value == null ? null : new System.WeakReference(value); }
        }
    }



}
