/*
 * Stores input metadata as local files and loads it back into cache entries, with one lazily
 * created shared instance. Each entry's metadata is kept as XML in a file named after its id, and
 * the time it was last fetched is kept under the entry id in the "POTS" section of the index file.
 * LoadMetadata fills an entry from these files, SyncMetadata asks a service resolved at runtime
 * for newer XML and writes it back, and SaveMetadata writes a given metadata object. All file and
 * parse errors are swallowed, except errors from the remote call in SyncMetadata.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZENSANIA.Windows.UI.Controls;

namespace MetadataCache
{
    /// <summary>
    /// 输入元数据的本地存储
    /// </summary>
    internal class MetadataStore
    {
        /// <summary>
        /// Set once by GetInstance and then shared by every caller.
        /// </summary>
        private static MetadataStore instance = null;
        private string cacheFolder = string.Empty;
        private CacheManagement.CacheManager cacheManager;
        /// <summary>
        /// Lock object for the double-checked creation in GetInstance.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// 初始化
        /// </summary>
        private MetadataStore()
        {
            // The folder is created up front because File.WriteAllText in SyncMetadata and
            // SaveMetadata throws when the directory is missing.
            if (!System.IO.Directory.Exists(this.GetCacheFolder()))
                System.IO.Directory.CreateDirectory(this.GetCacheFolder());
            cacheManager = new CacheManagement.CacheManager();
            cacheManager.Initialize();
        }
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static MetadataStore GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops two
            // threads that both saw null from each building an instance.
            if (instance == null)
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new MetadataStore();
                }
            return instance;
        }
        /// <summary>
        /// 基础路径
        /// </summary>
        public string GetCacheFolder()
        {
            // The path is computed on first use and reused afterwards. For example, a hash of 255
            // gives a folder named "CRff" under the base directory.
            if (string.IsNullOrEmpty(cacheFolder))
            {
                string dir = ZENSANIA.Environment.BaseDirectory;
                int hash = ZENSANIA.Environment.HashCode;
                cacheFolder = System.IO.Path.Combine(dir, string.Format("CR{0}", hash.ToString("x")));
            }
            return cacheFolder;
        }
        /// <summary>
        /// 密钥路径
        /// </summary>
        public string GetIndexFilePath()
        {
            // This index file is read by LoadMetadata and written by SyncMetadata, with one
            // timestamp for each entry id.
            return System.IO.Path.Combine(this.GetCacheFolder(), "Key");
        }
        /// <summary>
        /// 缓存管理器
        /// </summary>
        public CacheManagement.CacheManager GetCacheManager()
        {
            return cacheManager;
        }
        /// <summary>
        /// 从本地读取元数据
        /// </summary>
        /// <param name="entry">缓存项</param>
        public void LoadMetadata(EntryCaching.CacheEntry entry)
        {
            // Fallback fetch time used when the index file has no readable timestamp for this
            // entry.
            DateTime dt = DateTime.Parse("2013-09-10 09:10:56");
            try
            {
                // A missing key or an unparsable value throws, which goes to the catch below.
                string from = new IniConfiguration.IniFile(this.GetIndexFilePath()).ReadValue("POTS", entry.GetId().ToString());
                entry.SetLastFetched(DateTime.Parse(from));
                entry.SetLastRefreshed(entry.GetLastFetched());
            }
            catch
            {
                // This returns before the metadata file is read, so without a stored timestamp the
                // entry's Metadata is left as it was.
                entry.SetLastFetched(dt);
                return;
            }
            try
            {
                // The file name is the id followed by "Metadata.txt", matching the names
                // SyncMetadata and SaveMetadata write.
                string fileName = System.IO.Path.Combine(this.GetCacheFolder(), string.Format("{0}Metadata.txt", entry.GetId().ToString()));
                entry.Metadata = ZENSANIA.Serialization.SerializeHelper.DeserializeXml<ZENSANIA.Metadatas.InputMetadata>(
                    System.IO.File.ReadAllText(fileName));
                // UpdateCycle is taken as minutes, so a value of 30 gives a 30-minute lifetime. If
                // the file is missing or unreadable, Metadata and the lifetime are left unchanged.
                entry.SetLifetime(new TimeSpan(0, entry.Metadata.UpdateCycle, 0));
            }
            catch
            {
            }
        }
        /// <summary>
        /// 下载数据
        /// </summary>
        /// <param name="entry">缓存项</param>
        public void SyncMetadata(EntryCaching.CacheEntry entry)
        {
            DateTime val;
            // When no metadata is loaded yet, the fallback time is sent instead of the last fetch
            // time.
            if (entry.Metadata == null)
                val = DateTime.Parse("2013-09-10 09:10:56");
            else 
                val = entry.GetLastFetched();
            // The proxy type is looked up by name and its instance comes from the service
            // container. Exceptions from InvokeMember are not caught, so they propagate before
            // LastFetched is changed.
            Type type = ZENSANIA.Objects.ClassProvider.GetType("Local", "DataMetadataProxy");
            object obj = ZENSANIA.Services.ServiceContainer.GetService(type);
            // The time is captured before the remote call and becomes the new fetch time even
            // when nothing new comes back.
            DateTime now = DateTime.Now;
            //拿到数据
            string xml = (string)type.InvokeMember("LoadMetadata",
                System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[] { entry.GetId(), val });
            // This is set before the reply is checked, so an empty or invalid reply still advances
            // the fetch time.
            entry.SetLastFetched(now);

            // On a null or empty reply nothing is written and the stored index time stays as it
            // was.
            if (string.IsNullOrEmpty(xml) == false)
            {
                try
                {
                    entry.Metadata = ZENSANIA.Serialization.XmlSerializer.Deserialize<ZENSANIA.Metadatas.InputMetadata>(xml);
                    entry.SetLifetime(new TimeSpan(0, entry.Metadata.UpdateCycle, 0));
                }
                catch
                {
                    // On invalid XML the method returns before writing, so the file on disk keeps
                    // the previous metadata.
                    return;
                }
                // The index timestamp is written only after the file, so a failed file write leaves
                // the old time and the next sync fetches again; write failures are ignored, so the
                // in-memory entry can be newer than disk.
                try
                {
                    //更新数据
                    string fileName = System.IO.Path.Combine(this.GetCacheFolder(), string.Format("{0}Metadata.txt", entry.GetId().ToString()));
                    // The timestamp written next uses the "yyyy-MM-dd HH:mm:ss" format, which
                    // LoadMetadata reads back with DateTime.Parse.
                    System.IO.File.WriteAllText(fileName, xml);
                    //保存程序最后获取数据的时间
                    new IniConfiguration.IniFile(this.GetIndexFilePath()).WriteValue("POTS", entry.GetId().ToString(), now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="metadataId">元数据标识</param>
        /// <param name="metadata">元数据</param>
        public void SaveMetadata(Guid metadataId, ZENSANIA.Metadatas.InputMetadata metadata)
        {
            // Only the metadata file is written, not the index timestamp, so LoadMetadata keeps
            // reporting the earlier fetch time. Any failure, including in serialization, is
            // ignored.
            try
            {
                //更新数据
                string fileName = System.IO.Path.Combine(this.GetCacheFolder(), string.Format("{0}Metadata.txt", metadataId.ToString()));
                string xml = ZENSANIA.Serialization.SerializeHelper.SerializeXml<ZENSANIA.Metadatas.InputMetadata>(metadata);
                System.IO.File.WriteAllText(fileName, xml);
            }
            catch
            {
            }
        }
    }
}
