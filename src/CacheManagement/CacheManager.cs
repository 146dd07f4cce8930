/*
 * Keeps a Guid-keyed table of cache entries, building each one on first request and syncing it
 * when its refresh period has run out. Initialize must run before GetOrAdd or Find, since it
 * creates the table. Find is the usual entry point: a miss falls through to GetOrAdd with a zero
 * lifetime, and a hit is checked against its last refresh time. The static helpers forward to the
 * entry, which hands loading and syncing to the shared metadata store.
 */
using EntryCaching;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZENSANIA.Threading;

namespace CacheManagement
{
    /// <summary>
    /// 最新刷新缓存管理器
    /// </summary>
    internal class CacheManager : IWorkerEngine
    {
        /// <summary>
        /// 计划表
        /// </summary>
        private Dictionary<Guid, CacheEntry> entries;

        /// <summary>
        /// 取数据刷新对象
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        internal CacheEntry GetOrAdd(Guid id, TimeSpan lifetime)
        {
            // A hit returns the stored entry unchanged, so the lifetime argument applies only to
            // newly built entries.
            CacheEntry entry = null;
            if (this.entries.TryGetValue(id, out entry))
            {
                return entry;
            }
            entry = new CacheEntry();
            CacheManager.SetEntryId(entry, id);
            // The fetch time and the last-refresh time both come from the clock.
            entry.SetLastFetched(ZENSANIA.Environment.NowTime);
            CacheManager.SetEntryLastRefreshed(entry, ZENSANIA.Environment.NowTime);
            // LoadMetadata runs after this, so if it assigns the entry's Metadata, that setter
            // replaces this lifetime with one derived from the update cycle.
            entry.SetLifetime(lifetime);
            entry.LoadMetadata();
            CacheManager.SyncEntry(entry);
            lock (this.entries)
            {
                // If an entry with this id is already stored, the table keeps that one and this
                // call still returns the entry it just built.
                if (!this.entries.ContainsKey(id))
                {
                    this.entries.Add(id, entry);
                }
            }
            this.Start();
            return entry;
        }

        /// <summary>
        /// 取数据刷新对象
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public CacheEntry Find(Guid id)
        {
            CacheEntry entry;
            bool found;
            // The table is read under the same lock that guards GetOrAdd's add.
            lock (this.entries)
            {
                found = this.entries.TryGetValue(id, out entry);
            }
            if (!found)
            {
                return this.GetOrAdd(id, new TimeSpan(0, 0, 0));
            }
            TimeSpan lifetime = CacheManager.GetEntryLifetime(entry);
            // A zero period means no refresh schedule, so the entry is synced on every lookup.
            if (lifetime.TotalMinutes == 0.0)
            {
                CacheManager.SyncEntry(entry);
                return entry;
            }
            DateTime lastRefreshed = entry.GetLastRefreshed();
            lifetime = entry.GetLifetime();
            // The entry is stale when its last refresh plus its lifetime is earlier than now and
            // no update is in progress. With a 30-minute lifetime, an entry refreshed 31 minutes
            // ago is synced and one refreshed 20 minutes ago is returned as is.
            if (lastRefreshed.AddSeconds(lifetime.TotalSeconds) < System.DateTime.Now && !entry.GetIsUpdating().Value)
            {
                // The refresh time is stamped before the sync, so lookups that arrive after this
                // point see a fresh time and do not start a second sync.
                entry.SetLastRefreshed(ZENSANIA.Environment.NowTime);
                entry.SyncMetadata();
            }
            return entry;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            this.entries = new Dictionary<Guid, CacheEntry>();
        }

        /// <summary>
        /// 开始
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
        }

        /// <summary>
        /// 停止
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {

        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetEntryId(CacheEntry entry, Guid id)
        {
            entry.SetId(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetEntryLastRefreshed(CacheEntry entry, DateTime time)
        {
            entry.SetLastRefreshed(time);
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SyncEntry(CacheEntry entry)
        {
            entry.SyncMetadata();
        }

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan GetEntryLifetime(CacheEntry entry)
        {
            return entry.GetLifetime();
        }
    }
}
