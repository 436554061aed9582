/*
 * Carries the outcome of a role update: an integer status built from the flag constants, a status
 * for related work, the role as updated and, if one was found, the conflicting role. Every
 * property except EntityInfo is a data member, so the result can cross data contract
 * serialization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class RoleUpdateResult
        : IUpdateResult
    {
        /// <summary>
        /// The OpStatus bits callers test.
        /// </summary>
        public const int errarguement = 4;
        /// <summary>
        /// Each value is a distinct single bit, so several can be OR-ed into OpStatus and tested
        /// with a bitwise AND, e.g. 32 | 2048 = 2080.
        /// </summary>
        public const int invalidated = 32;
        public const int valuecorrupted = 64;
        public const int conflict = 2048;
        public const int othererr = 4096;

        #region Constructor ...
        public RoleUpdateResult()
            : base()
        {
        }
        #endregion

        #region Public Properties ...
        [DataMember]
        public int OpStatus
        {
            get { return _opStatus; }
            set { _opStatus = value; }
        }
        [DataMember]
        public int RelatedOpStatus
        {
            get { return _relatedOpStatus; }
            set { _relatedOpStatus = value; }
        }

        [DataMember]
        public Role UpdatedItem
        {
            get;
            set;
        }

        [DataMember]
        public Role ConflictItem
        {
            get;
            set;
        }

        /// <summary>
        /// Text for the updated role, or "NULL" when none is set; not a data member, so it is not
        /// serialized.
        /// </summary>
        public string EntityInfo
        {
            get
            { return UpdatedItem == null ? "NULL" : UpdatedItem.ToString(); }
        }
        #endregion

        #region Private Fields ...
        private int _opStatus = 0;
        private int _relatedOpStatus = 0;
        #endregion

        #region Private Methods ...
        #endregion
        #region Public Methods ...
        #endregion
    }
}
