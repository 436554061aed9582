/*
 * Holds the mutable state shared while building a SQL query: separate text buffers for the filter
 * and ordering clauses, a current path string and two flags.
 */
using System.Text;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class SqlQueryExpr
    {
        private StringBuilder _filterExpr;
        private StringBuilder _orderExpr;
        private string _currentPath;
        private bool _valueIsNull;
        private bool _pathAppended;

        /// <summary>
        /// Starts with empty buffers and an empty path, and ValueIsNull keeps its default of false.
        /// </summary>
        public SqlQueryExpr()
        {
            FilterExpr = new StringBuilder();
            OrderExpr = new StringBuilder();
            CurrentPath = "";
            PathAppended = false;
        }

        public StringBuilder FilterExpr { get => _filterExpr; set => _filterExpr = value; }
        public StringBuilder OrderExpr { get => _orderExpr; set => _orderExpr = value; }
        public string CurrentPath { get => _currentPath; set => _currentPath = value; }
        public bool ValueIsNull { get => _valueIsNull; set => _valueIsNull = value; }
        public bool PathAppended { get => _pathAppended; set => _pathAppended = value; }
    }
}
