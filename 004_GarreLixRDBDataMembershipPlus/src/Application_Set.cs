/*
 * Describes a paged view over Application_ entities. Application_Set holds page size, block size,
 * filter, sort tokens and the list of pages, Application_PageBlock carries totals and a page array
 * for one block, and Application_Page marks one page by its zero-based index together with its
 * first and last items. All three are data contracts, but NameSpace on the set and Items on a page
 * have no DataMember, so data-contract serialization leaves them out. Apart from the derived
 * CacheKey and PageNumber, the classes only hold values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
      [Serializable]
      [DataContract(IsReference=false)]
      public class Application_Set 
      {
            #region Property: PageSize
            /// <summary>
            /// Defaults to 15 items per page and is part of CacheKey.
            /// </summary>
            int _pageSize = 15;
            [DataMember]
            public int PageSize_ { get { return _pageSize; } set{ _pageSize = value; } }
            #endregion Property: PageSize

            #region Property: PageBlockSize
            /// <summary>
            /// Defaults to 10 pages per block and is part of CacheKey.
            /// </summary>
            int _pageBlockSize = 10;
            [DataMember]
            public int PageBlockSize { get { return _pageBlockSize; } set{ _pageBlockSize = value; } }
            #endregion Property: PageBlockSize

            string nameSpace;
            public string NameSpace { get { return nameSpace; } set { nameSpace = value; } }
            
            string kindName;
            /// <summary>
            /// cacheSet, appSet, subSet, subSubSet, rndSet, mergSet
            /// </summary>
            [DataMember]
            public string SetKindName { get { return kindName; } set { kindName = value; } }

            string name;
            [DataMember]
            public string Name { get { return name; } set { name = value; } }
            
            string entityName;
            [DataMember]
            public string EntityName { get { return entityName; } set { entityName = value; } }
            
            #region Property: DoesSetExist
            bool _doesSetExist = false;
            [DataMember]
            public bool DoesSetExist { get { return _doesSetExist; } set{ _doesSetExist = value; } }
            #endregion Property: DoesSetExist

            #region Property: HasSyncTimeStampField
            bool _syncTimeStampFieldExist = false;
            [DataMember]
            public bool HasSyncTimeStampField { get { return _syncTimeStampFieldExist; } set { _syncTimeStampFieldExist = value; } }
            #endregion Property: HasSyncTimeStampField

            #region Property: EntityCount
            long _entityCount = 0;
            [DataMember]
            public long EntityCount { get { return _entityCount; } set{ _entityCount = value; } }
            #endregion Property: EntityCount

            /// <summary>
            /// The only query input in CacheKey; Sorters is not part of the key.
            /// </summary>
            string setFilter;
            [DataMember]
            public string SetFilter { get { return setFilter; } set { setFilter = value; } }

            /// <summary>
            /// The constructor does not create this list, so it stays null until assigned.
            /// </summary>
            System.Collections.Generic.List<QToken> sorters;
            [DataMember]
            public System.Collections.Generic.List<QToken> Sorters { get { return sorters; } set { sorters = value; } }

            /// <summary>
            /// Joins page size, block size and filter with dots. With the defaults and no filter
            /// the key is "15.10.", and a filter string is appended unchanged after the second dot.
            /// </summary>
            public string CacheKey
            {
                  get
                  {
                        return PageSize_ + "." + PageBlockSize + "." + (SetFilter == null ? "" : SetFilter);
                  }
            }

            List<Application_Page> _pages;
            [DataMember]
            public List<Application_Page> Pages { get { return _pages; } set { _pages = value; } }
            
            /// <summary>
            /// The constructor does not create this list, so it stays null until assigned.
            /// </summary>
            List<Application_Page> _pagesWindow;
            [DataMember]
            public List<Application_Page> PagesWindow { get { return _pagesWindow; } set { _pagesWindow = value; } }

            /// <summary>
            /// Sets the fixed schema, table and entity names and starts with an empty page list.
            /// </summary>
            public Application_Set() : base()
            {
                  NameSpace = "dbo";
                  Name = "Applications Table";
                  EntityName = "Application_";

                  _pages = new List<Application_Page>();
            }
      }
      
      [Serializable]
      [DataContract(IsReference = false)]
      public class Application_PageBlock 
      {
            #region Property: TotalEntities
            /// <summary>
            /// The three totals start at 0 and are filled by whoever builds the block.
            /// </summary>
            long _totalEntities = 0;
            [DataMember]
            public long TotalEntities { get { return _totalEntities; } set{ _totalEntities = value; } }
            #endregion Property: TotalEntities

            #region Property: TotalPages
            long _totalPages = 0;
            [DataMember]
            public long TotalPages { get { return _totalPages; } set{ _totalPages = value; } }
            #endregion Property: TotalPages

            #region Property: BlockCount
            int _blockCount = 0;
            [DataMember]
            public int BlockCount { get { return _blockCount; } set{ _blockCount = value; } }
            #endregion Property: BlockCount

            bool _isLastBlock;
            [DataMember]
            public bool IsLastBlock { get { return _isLastBlock; } set { _isLastBlock = value; } }

            Application_Page[] _pages;
            [DataMember]
            public Application_Page[] Pages { get { return _pages; } set { _pages = value; } }

            public Application_PageBlock() : base() { }
      }

      [Serializable]
      [DataContract(IsReference=false)]
      public class Application_Page
      {
            #region Property: Index
            /// <summary>
            /// Zero-based; PageNumber shows it one-based, so index 0 gives "1".
            /// </summary>
            int _index = 0;
            [DataMember]
            public int Index_ { get { return _index; } set { _index = value; } }
            #endregion Property: Index


            [DataMember]
            public string PageNumber
            {
                  get
                  {
                        return (Index_ + 1).ToString();
                  }

                  // The setter ignores its value, so deserialization can assign this member while
                  // the number stays derived from Index_.
                  set { }
            }
            


            Application_ _firstItem;
            [DataMember]
            public Application_ FirstItem { get { return _firstItem; } set { _firstItem = value; } }

            Application_ _lastItem;
            [DataMember]
            public Application_ LastItem { get { return _lastItem; } set { _lastItem = value; } }

            bool _isLastPage;
            [DataMember]
            public bool IsLastPage { get { return _isLastPage; } set { _isLastPage = value; } }

            /// <summary>
            /// Without DataMember the item list is not part of the data contract; only FirstItem
            /// and LastItem go with the page.
            /// </summary>
            List<Application_> _items;
            public List<Application_> Items { get { return _items; } set { _items = value; } }

            #region Constructor
            public Application_Page() { }

            /// <summary>
            /// Sets the zero-based index; the parameterless constructor leaves it at 0.
            /// </summary>
            public Application_Page(int idx)
            {
                  _index = idx;
            }
            #endregion
      }
}
