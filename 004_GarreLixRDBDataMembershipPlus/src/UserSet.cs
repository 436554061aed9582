/*
 * Describes the dbo Users set for paging: it holds the page size, page-block size, entity count,
 * filter and sort tokens, along with the UserPage lists built from them. The constructor fills in
 * the naming fields and an empty page list, and the two value arrays fill themselves on first
 * read. Only members marked DataMember are serialized, so NameSpace is left out.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// ASP.NET Membership Users Table (dbo.Users).
	/// </summary>
    [Serializable]
    [DataContract]
    public class UserSet
    {
        /// <summary>
        /// SetKindName, SetFilter, Sorters and PagesWindow are not set here and stay null until
        /// assigned.
        /// </summary>
        public UserSet ()
        {
            NameSpace = "dbo";
            Name = "Users Table";
            EntityName = "User";
			_pages = new List<UserPage>();
		}

        public string NameSpace { get; set; }

        [DataMember]
        public string SetKindName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public string[] PasswordFormatValues
        {
            // The array is built on the first read; the empty setter throws away any assigned or
            // deserialized value, so the fixed list is always returned.
            get {
                    if (_PasswordFormatValues == null) {
                        _PasswordFormatValues = new string[] { "Clear", "Encrypted", "Hashed" };
                    }

                return _PasswordFormatValues;
            }
            set { }
        }

        string[] _PasswordFormatValues = null;

        [DataMember]
        public string[] StatusValues
        {
            // Filled on first read, like PasswordFormatValues, and the empty setter likewise
            // ignores assignment.
            get
            {
                if (_StatusValues == null)
                {
                    _StatusValues = new string[] { "OK", "LockedOut", "Expired" };
                }

                return _StatusValues;
            }
            set { }
        }

        string[] _StatusValues = null;

        int _pageSize = 15;
        [DataMember]
        public int PageSize_ { get { return _pageSize; } set { _pageSize = value; } }
        
        int _pageBlockSize = 10;
        [DataMember]
        public int PageBlockSize { get { return _pageBlockSize; } set { _pageBlockSize = value; } }

        bool _doesSetExist = false;
        [DataMember]
        public bool DoesSetExist { get { return _doesSetExist; } set { _doesSetExist = value; } }

        bool _syncTimeStampFieldExist = false;
        [DataMember]
        public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }

        long _entityCount = 0;
        [DataMember]
        public long EntityCount { get { return _entityCount; } set { _entityCount = value; } }

        [DataMember]
        public string SetFilter { get; set; }

        [DataMember]
        public List<QToken> Sorters { get; set; }

        public string CacheKey
        {
            get
            {
                // With the defaults and no filter this gives "15.10."; a null filter and an empty
                // filter produce the same key.
                return PageSize_ + "." + PageBlockSize + "." + ((SetFilter == null) ? "" : SetFilter);
            }
        }

        List<UserPage> _pages;
        [DataMember]
        public List<UserPage> Pages { get { return _pages; } set { _pages = value; } }

        /// <summary>
        /// Unlike Pages, this list is not created by the constructor.
        /// </summary>
        List<UserPage> _pagesWindow;
        [DataMember]
        public List<UserPage> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } } 
    }
}
