/*
 * Models a tree of set references, where SetRefTree owns the root nodes and a current node, and
 * each SetRefInfo links a current set and keys to a joint set and keys. Children are held strongly
 * in ChildRefs while parents are held weakly, and GetRefPath walks parent links upward to build a
 * separated path of MemberRef values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class SetRefTree
    {
        private SetRefInfo _currRef = null;
        public SetRefInfo CurrentRef
        {
            get { return _currRef; }
            set { _currRef = value; }
        }

        private bool _uniqueRequired = false;
        public bool UniqueRequired
        {
            get { return _uniqueRequired; }
            set { _uniqueRequired = value; }
        }

        /// <summary>
        /// Created lazily on first read and has no setter, so callers fill it through the returned
        /// list.
        /// </summary>
        private List<SetRefInfo> _refRoots = null;
        public List<SetRefInfo> RefRoots
        {
            get 
            {
                if (_refRoots == null)
                    _refRoots = new List<SetRefInfo>();
                return _refRoots; 
            }            
        }

        /// <summary>
        /// Reading RefRoots here creates the list if needed, so the check never sees null.
        /// </summary>
        public bool IsNonEmpty()
        {
            return RefRoots.Count > 0;
        }
    }

    /// <summary>
    /// One node of the reference tree; the caller must set both ChildRefs and ParentRef, because
    /// neither property updates the other.
    /// </summary>
    public class SetRefInfo
    {
        private string _jointSetPath_ = null;
        public string JointSetPath_
        {
            get { return _jointSetPath_; }
            set { _jointSetPath_ = value; }
        }
        private string _jointSetName_ = null;
        public string JointSetName_
        {
            get { return _jointSetName_; }
            set { _jointSetName_ = value; }
        }
        private string[] _jointKeys_ = null;
        public string[] JointKeys_
        {
            get { return _jointKeys_; }
            set { _jointKeys_ = value; }
        }
        private string _currSetPath_ = null;
        public string CurrSetPath_
        {
            get { return _currSetPath_; }
            set { _currSetPath_ = value; }
        }
        private string _currSetName_ = null;
        public string CurrSetName_
        {
            get { return _currSetName_; }
            set { _currSetName_ = value; }
        }
        private string[] _currKeys_ = null;
        public string[] CurrKeys_
        {
            get { return _currKeys_; }
            set { _currKeys_ = value; }
        }
        private string _memberRef = null;
        public string MemberRef
        {
            get { return _memberRef; }
            set { _memberRef = value; }
        }
        private Dictionary<string, string> _memberAttribs = null;
        public Dictionary<string, string> MemberAttribs
        {
            get { return _memberAttribs; }
            set { _memberAttribs = value; }
        }
        private IJointSet _setRef = null;
        public IJointSet SetRef
        {
            get { return _setRef; }
            set { _setRef = value; }
        }

        /// <summary>
        /// Stored as a WeakReference so a child does not keep its parent alive; ParentRef reads
        /// null when unset or when the parent has been collected.
        /// </summary>
        private WeakReference _parentRef = null;
        public SetRefInfo ParentRef
        {
            get 
            { 
                return _parentRef == null ? 
                    null : _parentRef.Target as SetRefInfo; 
            }
            // Assigning null clears the link rather than wrapping a null target.
            set { _parentRef = value == null ? null : new WeakReference(value); }
        }

        /// <summary>
        /// Created lazily on first read with no setter, so children are added through the returned
        /// list.
        /// </summary>
        private List<SetRefInfo> _childRefs = null;
        public List<SetRefInfo> ChildRefs
        {
            get 
            {
                if (_childRefs == null)
                    _childRefs = new List<SetRefInfo>();
                return _childRefs;
            }           
        }

        /// <summary>
        /// Builds the path from this node up to the topmost reachable ancestor; for a root with
        /// MemberRef "A", a child "B" and this node "C", the result is "A_B_C" with the default
        /// separator.
        /// </summary>
        public string GetRefPath(string sep = "_")
        {
            SetRefInfo srInfo = this;
            string path = "";
            while (srInfo != null)
            {
                // The starting node supplies the tail alone, so no trailing separator appears; a
                // null MemberRef concatenates as empty text.
                if (srInfo == this)
                    path = srInfo.MemberRef;
                else
                    path = srInfo.MemberRef + sep + path;
                // The walk stops at a node with no parent or a collected one, so the path is cut
                // short if an ancestor is no longer alive.
                srInfo = srInfo.ParentRef;
            }
            return path;
        }

    }
}
