/*
 * Carries the outcome of an Announcement update as a data contract: two integer status codes, the
 * item as it was updated and an optional conflicting item.
 */
using System;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      [Serializable]
      [DataContract(IsReference = false)]
      public class AnnouncementUpdateResult : IUpdateResult 
      {
            #region Property: OpStatus
            /// <summary>
            /// Both status codes start at 0 and are plain settable values; nothing in this class
            /// interprets them.
            /// </summary>
            private int _opStatus = 0;
            [DataMember]
            public int OpStatus { get { return _opStatus; } set{ _opStatus = value; } }
            #endregion Property: OpStatus

            #region Property: RelatedOpStatus
            private int _relatedOpStatus = 0;
            [DataMember]
            public int RelatedOpStatus { get { return _relatedOpStatus; } set{ _relatedOpStatus = value; } }
            #endregion Property: RelatedOpStatus

            Announcement _updatedItem;
            Announcement _conflictItem;

            [DataMember]
            public Announcement UpdatedItem 
            { 
                  get 
                  { 
                        return _updatedItem; 
                  } 
                  
                  set 
                  {
                        _updatedItem = value;
                  } 
            }

            [DataMember]
            public Announcement ConflictItem 
            { 
                  get 
                  { 
                        return _conflictItem; 
                  } 
                  
                  set 
                  {
                        _conflictItem = value;
                  } 
            }

            /// <summary>
            /// Gives "NULL" when no updated item is set; otherwise it gives the item's ToString,
            /// which leaves out Description.
            /// </summary>
            public string EntityInfo
            {
                  get
                  {
                        if (UpdatedItem == null) return "NULL";
                        return UpdatedItem.ToString();
                  }
            }
            
            public AnnouncementUpdateResult() : base() { }
      }
}
