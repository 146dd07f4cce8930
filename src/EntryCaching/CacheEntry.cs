/*
 * Holds the state of one cached dataset: its Guid, its refresh period, its last refresh and fetch
 * times, the metadata loaded for it, and a thread-safe flag that marks an update in progress.
 * Loading and syncing are handed to the shared MetadataStore instance, which receives the entry
 * itself and so can read and set these members. Assigning non-null Metadata resets the refresh
 * period from the metadata's update cycle, so a period set by the manager lasts only until
 * metadata is assigned.
 */
using ZENSANIA.Metadatas;
using ZENSANIA.Threading;
using MetadataCache;
using System;
using System.Runtime.CompilerServices;

namespace EntryCaching
{
    /// <summary>
    /// 数据刷新对象
    /// </summary>
    internal class CacheEntry
    {
        /// <summary>
        /// 数据刷新对象
        /// </summary>
        public CacheEntry()
        {
            // The flag starts false and is created here so callers can read its Value without a
            // null check. Its setter is private, so this is the flag object the entry keeps for
            // its whole life.
            this.SetIsUpdating(new ThreadSafeObject<Boolean>(false));
        }

        /// <summary>
        /// 数据刷新对象
        /// </summary>
        public InputMetadata Metadata
        {
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.metadata;
            }
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.metadata = value;
                if (value != null)
                {
                    // The update cycle is taken as minutes and split into hours and minutes, so 90
                    // gives 1 hour 30 minutes (90 / 60 = 1, 90 % 60 = 30). A null value leaves the
                    // previous period in place.
                    this.SetLifetime(new TimeSpan(CacheEntry.GetUpdateCycle(value) / 60, CacheEntry.GetUpdateCycle(value) % 60, 0));
                }
            }
        }

        /// <summary>
        /// 数据集ID
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public Guid GetId()
        {
            return this.id;
        }

        /// <summary>
        /// 数据集ID
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void SetId(Guid value)
        {
            this.id = value;
        }

        /// <summary>
        /// 周期
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public TimeSpan GetLifetime()
        {
            // CacheManager.Find treats a zero period as an instruction to sync on every lookup.
            return this.lifetime;
        }

        /// <summary>
        /// 周期
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLifetime(TimeSpan value)
        {
            this.lifetime = value;
        }

        /// <summary>
        /// 刷新锁
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public ThreadSafeObject<Boolean> GetIsUpdating()
        {
            return this.isUpdating;
        }

        /// <summary>
        /// 刷新锁
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIsUpdating(ThreadSafeObject<Boolean> value)
        {
            this.isUpdating = value;
        }

        /// <summary>
        /// 上次刷新时间
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetLastRefreshed()
        {
            // CacheManager.Find adds the lifetime to this value and compares the result with the
            // current time to decide whether a sync is due.
            return this.lastRefreshed;
        }

        /// <summary>
        /// 上次刷新时间
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLastRefreshed(DateTime value)
        {
            this.lastRefreshed = value;
        }

        /// <summary>
        /// 最后获取时间
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetLastFetched()
        {
            return this.lastFetched;
        }

        /// <summary>
        /// 最后获取时间
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLastFetched(DateTime value)
        {
            // Set when the manager creates the entry, from the same clock reading source as the
            // first refresh time.
            this.lastFetched = value;
        }

        /// <summary>
        /// 计划
        /// </summary>
        private InputMetadata metadata;

        /// <summary>
        /// 数据集ID
        /// </summary>
        private Guid id;

        /// <summary>
        /// 周期
        /// </summary>
        private TimeSpan lifetime;

        /// <summary>
        /// 刷新锁
        /// </summary>
        private ThreadSafeObject<bool> isUpdating;

        /// <summary>
        /// 上次刷新时间
        /// </summary>
        private DateTime lastRefreshed;

        /// <summary>
        /// 最后获取时间
        /// </summary>
        private DateTime lastFetched;

        /// <summary>
        /// 初始化本地计划
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal void LoadMetadata()
        {
            // Lets the store fill this entry from its local data. The manager calls this only
            // while building a new entry, before the entry's first sync.
            CacheEntry.GetStore().LoadMetadata(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal void SyncMetadata()
        {
            // Called right after loading, and again whenever Find judges the entry stale or finds
            // its period is zero.
            CacheEntry.GetStore().SyncMetadata(this);
        }

        /// <summary>
        /// A null argument throws, because UpdateCycle is read from it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetUpdateCycle(InputMetadata metadata)
        {
            return metadata.UpdateCycle;
        }

        /// <summary>
        /// Returns the store's shared instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static MetadataStore GetStore()
        {
            // Every entry shares this one store instance, so loads and syncs for all entries go
            // through the same object.
            return MetadataStore.GetInstance();
        }
   }
}
