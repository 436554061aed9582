/*
 * Describes one page of MemberNotification results: a zero-based index, the first and last items,
 * a last-page flag and the item list. PageNumber is derived from the index.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class MemberNotificationPage
    {
        private int _index = 0;
        private MemberNotification _firstItem;
        private MemberNotification _lastItem;
        private bool _isLastPage;
        private List<MemberNotification> _items;

        /// <summary>
        /// This is the only constructor, so every page is created with an explicit zero-based
        /// index.
        /// </summary>
        public MemberNotificationPage(int idx)
        {
            this._index = idx;
        }

        [DataMember]
        public int Index_ { get => 
            this._index;
            set => 
                this._index = value;
        }

        /// <summary>
        /// Always Index_ plus one, as text, so index 0 gives "1". The empty setter makes it a
        /// writable data member, but any value assigned to it is discarded.
        /// </summary>
        [DataMember]
        public string PageNumber { get => 
            (this.Index_ + 1).ToString();
            set { }
        }

        [DataMember]
        public MemberNotification FirstItem { get => 
            this._firstItem;
            set => 
                this._firstItem = value;
        }

        [DataMember]
        public MemberNotification LastItem { get => 
            this._lastItem;
            set => 
                this._lastItem = value;
        }

        [DataMember]
        public bool IsLastPage { get => 
            this._isLastPage;
            set => 
                this._isLastPage = value;
        }

        /// <summary>
        /// Has no DataMember attribute, so data contract serialization leaves out the item list
        /// while still carrying FirstItem and LastItem.
        /// </summary>
        public List<MemberNotification> Items { get => 
            this._items;
            set => 
                this._items = value;
        }
    }
}
