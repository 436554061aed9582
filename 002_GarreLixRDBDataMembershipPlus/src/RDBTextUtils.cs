/*
 * Serves localized strings from a resource store file under the application's Services/DataService
 * folder. Get_URL_Reader loads that store once and keeps it in a memory cache with a 20-minute
 * sliding expiry, shutting it down when evicted. GetString resolves an id for the effective locale
 * through a second cache of lookup results that expires after one idle minute. Lookups fall back
 * from the requested culture through its parent cultures to locale 0, and finally to the caller's
 * default string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using GarreLix.Resources.Shared;
using GarreLix.Resources.Storage;
using System.Web.Hosting;
using System.IO;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix
{
    public class RDBTextUtils
    {
        static MemoryCache cache = new MemoryCache("uni-res-reader");
        static Object reader_init_lock = new Object();
        /// <summary>
        /// Holds ResItemHolder entries keyed by id and LCID.
        /// </summary>
        static MemoryCache strcache = new MemoryCache("uni-res-strings");
        /// <summary>
        /// Guards the check-then-add on strcache; NoRecursion means a thread holding it must not
        /// re-enter GetString.
        /// </summary>
        static ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);


        // Returns reader.  Creates one if it is null.
        public static UniResStoreLiteReader Get_URL_Reader()
        {
            string segKernalPath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "Services" + Path.DirectorySeparatorChar + "DataService");
            segKernalPath = Path.Combine(segKernalPath, "StringResources.didxl");
            // The unlocked read is the fast path; the read repeated under the lock keeps two
            // threads that both missed from loading the file twice.
            UniResStoreLiteReader reader = cache[segKernalPath] as UniResStoreLiteReader;
            if (reader == null)
            {
                lock (reader_init_lock)
                {
                    reader = cache[segKernalPath] as UniResStoreLiteReader;
                    if (reader == null)
                    {
                        // Load the reader
                        reader = UniResStoreLiteReader.Load(segKernalPath, CultureInfo.GetCultures(CultureTypes.NeutralCultures), true);

                        // Create a new CacheItem based on our reader
                        CacheItem item = new CacheItem(segKernalPath);
                        item.Value = reader;

                        // Setup the policy for our item to work with a CacheItemRemovedCallback and a sliding window
                        // Sliding window is set to 20 min.
                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.SlidingExpiration = TimeSpan.FromMinutes(20);
                        policy.Priority = CacheItemPriority.Default;
                        policy.RemovedCallback = new CacheEntryRemovedCallback(ReaderRemovedCallback);

                        // Add our new item to the cache
                        cache.Add(item, policy);
                    }
                }
            }

            return reader;
        }

        // This will get called when our UniResStoreReader is removed from the cache
        private static void ReaderRemovedCallback(CacheEntryRemovedArguments args)
        {
            UniResStoreLiteReader reader = args.CacheItem.Value as UniResStoreLiteReader;
            // Any eviction, including sliding expiry, shuts the evicted reader down.
            reader.ShutDown();
        }

        public static string GetString(string cacheId, string defaultStr)
        {
            DateTime dtm;
            UniResStoreLiteReader reader = RDBTextUtils.Get_URL_Reader();
            return RDBTextUtils.GetString(reader, cacheId, defaultStr, out dtm);
        }

        /// <summary>
        /// Wraps a lookup result so a missing string (null itm) can still be cached, since
        /// MemoryCache does not accept null values; a cached miss returns the default without
        /// querying the store until it expires.
        /// </summary>
        public class ResItemHolder
        {
            public ResStrItem itm { get; set; }
        }

        public static string GetString(IUniResStore reader, string cacheId, string defaultStr, out DateTime LastModified)
        {
            LastModified = DateTime.MinValue;
            if (reader == null)
                return defaultStr;

            int lcid = LexicContext.GetEffective().LCID;

            // The key pairs id and locale, so id Title under LCID 1033 gives Title:1033 and each
            // culture caches separately.
            string ckey = "" + cacheId + ":" + lcid;
            _lock.EnterReadLock();
            ResItemHolder itmholder = strcache[ckey] as ResItemHolder;
            _lock.ExitReadLock();

            bool isWrite = false;
            try
            {
                if (itmholder == null)
                {
                    _lock.EnterWriteLock();
                    isWrite = true;
                    // Checked again under the write lock because another thread may have added the
                    // key after the read-locked miss.
                    itmholder = strcache[ckey] as ResItemHolder;
                    if (itmholder == null)
                    {
                        itmholder = new ResItemHolder();
                        itmholder.itm = _getString(reader, cacheId, lcid);
                        CacheItem item = new CacheItem(ckey);
                        item.Value = itmholder;
                        CacheItemPolicy policy = new CacheItemPolicy();
                        policy.SlidingExpiration = TimeSpan.FromMinutes(1);
                        policy.Priority = CacheItemPriority.Default;
                        strcache.Add(item, policy);
                    }
                }

                if (itmholder.itm == null)
                    return defaultStr;
                else
                {
                    LastModified = itmholder.itm.LastModified;
                    return itmholder.itm.Text;
                }

            }
            finally
            {
                // Only the miss path took the write lock, so only it releases here, also when
                // _getString throws.
                if (isWrite)
                    _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Tries lcid, then each parent culture, then locale 0: for en-US (1033) the order is 1033,
        /// 9, 127, then 0, since the invariant culture 127 has no distinct parent. Starting from -1
        /// it tries only locale 0.
        /// </summary>
        private static ResStrItem _getString(IUniResStore reader, string cacheId, int lcid)
        {
            ResStrItem ritm = null;
            ResStrItem id = new ResStrItem();
            id.ID = cacheId;

            while (true)
            {
                if (lcid != -1)
                {
                    id.LocID = lcid;
                    ritm = reader.GetText(id);
                }
                else
                {
                    id.LocID = 0;
                    ritm = reader.GetText(id);
                    if (ritm == null) return null;
                }

                if (ritm != null)
                    return ritm;

                lcid = GetParentLCID(lcid);
                if (lcid == -1) break;
            }

            id.LocID = 0;
            ritm = reader.GetText(id);
            return ritm;
        }

        /// <summary>
        /// Returns -1 when the culture is its own parent, as the invariant culture is, or when the
        /// LCID cannot be turned into a culture, which ends the fallback walk.
        /// </summary>
        public static int GetParentLCID(int lcid)
        {
            try
            {
                var culture = new CultureInfo(lcid);
                var parOool = culture.Parent != null && culture.Parent.LCID != culture.LCID;
                return parOool ? culture.Parent.LCID : -1;
            }
            catch
            {
                return -1;
            }
        }

    }
}
