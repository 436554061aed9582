/*
 * Describes a paged view of the SignalRHostState set: paging sizes, store names, existence and
 * sync-timestamp flags, entity count, filter and sort tokens, the pages loaded so far and a window
 * over them. The constructor sets the default names and an empty page list. PagesWindow and
 * Sorters remain null until they are assigned. CacheKey merges the paging sizes and the filter
 * into one string, so views with equal paging and filter produce the same key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace GarreLix.RDB.Data.MembershipPlus
{
	[Serializable]
	[DataContract]
	public class SignalRHostStateSet
	{
		/// <summary>
		/// These defaults come from field initializers, which data contract deserialization skips;
		/// a deserialized set gets its values from the incoming data.
		/// </summary>
		private int _pageSize = 15;
		private int _pageBlockSize = 10;
		private bool _doesSetExist = false;
		private bool _syncTimeStampFieldExist = false;
		private long _entityCount = 0;
		private List<SignalRHostStatePage> _pages;
		private List<SignalRHostStatePage> _pagesWindow;
		private string _nameSpace;
		private string _setKindName;
		private string _name;
		private string _entityName;
		private string _setFilter;
		private List<QToken> _sorters;

		public SignalRHostStateSet()
		{
			this.NameSpace = "dbo";
			this.Name = "SignalRHostStates Table";
			this.EntityName = "SignalRHostState";
			this._pages = new List<SignalRHostStatePage>();
		}

		[DataMember]
		public int PageSize_
		{
			get
			{
				return this._pageSize;
			}

			set
			{
				this._pageSize = value;
			}
		}

		[DataMember]
		public int PageBlockSize
		{
			get
			{
				return this._pageBlockSize;
			}

			set
			{
				this._pageBlockSize = value;
			}
		}

		/// <summary>
		/// Lacks a DataMember attribute, so the "dbo" value from the constructor is not carried by
		/// data contract serialization.
		/// </summary>
		public string NameSpace { get => this._nameSpace; set => this._nameSpace = value; }
		[DataMember]
		public string SetKindName { get => this._setKindName; set => this._setKindName = value; }
		[DataMember]
		public string Name { get => this._name; set => this._name = value; }
		[DataMember]
		public string EntityName { get => this._entityName; set => this._entityName = value; }
		[DataMember]
		public bool DoesSetExist
		{
			get
			{
				return this._doesSetExist;
			}

			set
			{
				this._doesSetExist = value;
			}
		}

		[DataMember]
		public bool HasSyncTimeStampField
		{
			get
			{
				return this._syncTimeStampFieldExist;
			}

			set
			{
				this._syncTimeStampFieldExist = value;
			}
		}

		[DataMember]
		public long EntityCount
		{
			get
			{
				return this._entityCount;
			}

			set
			{
				this._entityCount = value;
			}
		}

		[DataMember]
		public string SetFilter { get => this._setFilter; set => this._setFilter = value; }
		[DataMember]
		public List<QToken> Sorters { get => this._sorters; set => this._sorters = value; }

		[DataMember]
		public List<SignalRHostStatePage> Pages
		{
			get
			{
				return this._pages;
			}

			set
			{
				this._pages = value;
			}
		}

		[DataMember]
		public List<SignalRHostStatePage> PagesWindow
		{
			get
			{
				return this._pagesWindow;
			}

			set
			{
				this._pagesWindow = value;
			}
		}

		public string CacheKey
		{
			get
			{
				// Concatenates page size, ".", block size, "." and the filter, with null mapped to
				// empty. The defaults without a filter give "15.10."; filter "x" gives "15.10.x".
				// Names, sorters and pages are excluded from the key.
				string[] sss = new string[5] { this.PageSize_.ToString(), ".", this.PageBlockSize.ToString(), ".",
                  (this.SetFilter == null)?"":this.SetFilter};

				return String.Concat(sss);
			}
		}
	}
}
