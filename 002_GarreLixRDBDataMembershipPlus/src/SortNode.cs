/*
 * Forms the nodes of a sort chain: each names one property, points forward through Next and back
 * through weak Prev or PrevBy links, and carries a direction plus null, bool and entity-access
 * flags. ThenBys lists the nodes that may follow; they come from loadOptions when none were given
 * and are filtered by ReduceThenBys, which also sets the Level and back links of those kept.
 * Copies take a copied provider and the flags.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public abstract class SortNode
    {
        public abstract string Name { get; }
        public abstract string Property { get; }
        public abstract SortNode Next { get; set; }

        /// <summary>
        /// The copy comes from CreateNode and gets a copied provider and the flags; this method
        /// itself does not copy Next, Level, the back links or ThenBys.
        /// </summary>
        public virtual SortNode CreateCopy()
        {
            var copy = CreateNode();
            copy.Provider = Provider.CreateCopy();
            copy.IsTopChain = IsTopChain;
            copy.Ascending = Ascending;
            copy.IsNullable = IsNullable;
            copy.IsBool = IsBool;
            copy.IsNullWrapped = IsNullWrapped;
            copy.IsEntityAccess = IsEntityAccess;
            copy.IsItemNamed = IsItemNamed;
            return copy;
        }

        public abstract SortNode CreateNode();

        public abstract void UpdateQuery<T>(ref IEnumerable<T> Enum, out bool Suc);
        public abstract void Append<T>(ref IEnumerable<T> Enum, out SortNode next, out bool Suc);

        public abstract void Append<T>(ref IEnumerable<T> Enum, bool? Ascending, out SortNode next, out bool Suc);
        public abstract void Append<T>(ParameterExpression p, Expression cac, ref IEnumerable<T> Enum, bool? Ascending, out SortNode next, out bool Suc);

        public abstract void ToSql(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins);

        protected abstract void loadOptions();

        protected QueryGenerator _provider = null;
        public QueryGenerator Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        public bool Ascending = true;

        public bool IsTopChain = true;
        /// <summary>
        /// Set by ReduceThenBys: it rises by one across each PrevBy step and stays the same across
        /// entity access.
        /// </summary>
        public int Level = 0;

        private WeakReference _prev = null;
        /// <summary>
        /// Weak references, so back links do not keep earlier nodes alive; the getter yields null
        /// when unset or collected.
        /// </summary>
        public SortNode Prev
        {
            get { return _prev == null || _prev.Target == null ? null : _prev.Target as SortNode; }
            set { _prev = new WeakReference(value); }
        }

        private WeakReference _prevBy = null;
        public SortNode PrevBy
        {
            get { return _prevBy == null || _prevBy.Target == null ? null : _prevBy.Target as SortNode; }
            set { _prevBy = new WeakReference(value); }
        }

        private SortNode _thenBy = null;
        public SortNode CurrThenBy
        {
            get { return _thenBy; }
            set { _thenBy = value; }
        }

        protected SortNode[] _thenBys = null;

        public SortNode[] ThenBys
        {
            // Reduced on first read, loading options if none were set; setting null clears the
            // array but leaves Reduced as it was.
            get
            {
                if (!Reduced)
                    ReduceThenBys(_thenBys);

                return _thenBys;
            }
            set
            {
                if (value != null)
                    ReduceThenBys(value);
                else
                    _thenBys = null;
            }
        }

        public bool IsNullable = false;

        public bool IsBool
        {
            get { return _isBool; }
            set { _isBool = value; }
        }

        public bool IsNullWrapped
        {
            get
            { 
                // Reports false for non-nullable nodes whatever was stored.
                return IsNullable ? _isWrapped : false;
            }
            set
            {
                _isWrapped = value;
            }
        }

        public bool IsItemNamed
        {
            get { return _isItemNamed; }
            set { _isItemNamed = value; }
        }

        private bool _isBool = false;
        private bool _isWrapped = false;
        private bool _isItemNamed = false;
        public bool IsEntityAccess = false;

        private bool Reduced = false;

        /// <summary>
        /// This method ensures that valid sort chains are maintained to preserve query determinism.
        /// </summary>
        /// <param name="value"></param>
        private void ReduceThenBys(SortNode[] value)
        {
            if (value == null)
            {
                loadOptions();
                value = _thenBys;
            }

            // Excluded names are this node's own plus those of PrevBy ancestors with the same
            // SetTypeID, entity-access nodes aside; after Title then CreatedDate neither is
            // offered again, while entity-access options such as UserRef stay.
            var lc = new List<string>();
            if (!IsEntityAccess)
                lc.Add(Name);

            var track = PrevBy;
            var set = Provider.SetTypeID;
            while (track != null)
            {
                if (set == track.Provider.SetTypeID && !track.IsEntityAccess)
                    lc.Add(track.Name);

                track = track.PrevBy;
            }

            _thenBys = (from d in value where (d.IsEntityAccess || !lc.Contains(d.Name)) select d).ToArray();

            // If this node is entity access, the options keep its level and link through Prev;
            // otherwise they link through PrevBy one level deeper, so 0 becomes 1.
            foreach(var d in _thenBys)
            {
                d.Level = Level;
                if (IsEntityAccess)
                    d.Prev = this;
                else
                {
                    d.PrevBy = this;
                    d.Level++;
                }
            }

            Reduced = true;
        }
    }
}
