/*
 * Keeps per-id maps of filter values in one lazily created instance and applies them to metadata
 * taken from the cache manager. StoreValues adds or replaces the map for an id while holding the
 * instance lock. GetMetadata reads that map under the same lock, then for each key enables the
 * first filter column whose Name equals it and sets that column's Value. RegisterMetadata saves
 * metadata to the store and assigns it to the cache entry for the id.
 */
namespace App.Caching
{
  using ZENSANIA.Metadatas;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.CompilerServices;

  internal class MetadataCache2
  {
    private static MetadataCache2 instance;

    private static object syncRoot;

    private Dictionary<Guid, Dictionary<string, object>> values;

    private MetadataCache2()
    {
      this.values = new Dictionary<Guid, Dictionary<string, object>>();
    }

    public static MetadataCache2 GetInstance()
    {
      if (instance == null)
      {
        lock (syncRoot)
        {
          // Checked again inside the lock so two threads that both saw null create only one
          // instance.
          if (instance == null)
          {
            instance = new MetadataCache2();
          }
        }
      }

      return instance;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    internal void StoreValues(Guid id, Dictionary<string, object> filterValues)
    {
      // A second call for the same id replaces the earlier map, and the caller's dictionary is
      // kept by reference.
      if (values.ContainsKey(id))
      {
        values[id] = filterValues;
        return;
      }

      values.Add(id, filterValues);
    }

    public static InputMetadata GetMetadata(Guid id)
    {
      // An empty id returns null without looking up the cache or the stored values.
      if (id == Guid.Empty)
      {
        return null;
      }

      InputMetadata inputMetadata = GetMetadataObject(MetadataCache.MetadataStore.GetInstance().GetCacheManager().Find(id));
      Dictionary<string, object> value;
      // StoreValues is synchronized on the instance, so the read takes the same lock.
      lock (GetInstance())
      {
        GetInstance().values.TryGetValue(id, out value);
      }
      // With no stored map the cached metadata is returned unchanged.
      if (value == null)
      {
        return inputMetadata;
      }

      foreach (KeyValuePair<string, object> item in value)
      {
        FilterState state = new FilterState();
        state.item = item;
        // Names are compared with case-sensitive string equality, and keys that match no column
        // are skipped.
        InputMetadata.FilterColumn filterColumn = inputMetadata.Filters.Where(state.Matches).FirstOrDefault();
        if (filterColumn == null)
        {
          continue;
        }

        // These changes are made on the object held by the cache entry, because GetMetadataObject
        // returns entry.Metadata directly.
        filterColumn.Enable = true;
        filterColumn.Value = state.item.Value.ToString();
        filterColumn.Type = Hashing.CryptoHelper.LookupString(2114);
      }

      return inputMetadata;
    }

    public static void RegisterMetadata(Guid id, InputMetadata metadata)
    {
      GetStore().SaveMetadata(id, metadata);
      GetCacheManager(GetStore()).Find(id).Metadata = metadata;
    }

    /// <summary>
    /// Creates syncRoot before GetInstance can first lock on it.
    /// </summary>
    static MetadataCache2()
    {
      syncRoot = new object();
    }

    internal static InputMetadata GetMetadataObject(EntryCaching.CacheEntry entry)
    {
      return entry.Metadata;
    }

    internal static MetadataCache.MetadataStore GetStore()
    {
      return MetadataCache.MetadataStore.GetInstance();
    }

    internal static CacheManagement.CacheManager GetCacheManager(MetadataCache.MetadataStore store)
    {
      return store.GetCacheManager();
    }

    /// <summary>
    /// Holds one key/value pair so that Matches can serve as the Where predicate.
    /// </summary>
    private sealed class FilterState
    {
      public KeyValuePair<string, object> item;

      internal bool Matches(InputMetadata.FilterColumn column)
      {
        return NamesEqual(GetColumnName(column), item.Key);
      }

      internal static string GetColumnName(InputMetadata.FilterColumn column)
      {
        return column.Name;
      }

      internal static bool NamesEqual(string left, string right)
      {
        return left == right;
      }
    }
  }
}
