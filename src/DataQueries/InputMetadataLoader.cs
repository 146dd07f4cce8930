/*
 * Loads the rows behind an input described by InputMetadata, either by building a database
 * Condition from the input's enabled conditions, filters and sorts, or by running the input's Lua
 * script to produce one filter value. Both paths fetch through the ICacheService and copy the
 * result into a List of the entity type. LoadData picks between the two paths. LoadEntity finds a
 * single row by the metadata's ValueField, either by scanning the cached rows that
 * GetCachedMetadataRows has narrowed with ApplyFilters, or by querying with a limit of one. One
 * shared instance is handed out by GetInstance, and that instance resolves its root folder on
 * first use and keeps it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using App.Caching;
using Hashing;
using ZENSANIA.Data.Caching;
using ZENSANIA.Data.ORM;
using ZENSANIA.LuaScript;
using ZENSANIA.Loggers;
using ZENSANIA.Metadatas;
using ZENSANIA.Services;

namespace DataQueries
{
    
    /// <summary>
    /// 默认提供的数据输入接口实现
    /// </summary>
    internal partial class InputMetadataLoader
    {
        /// <summary>
        /// Holds the shared instance created by GetInstance; _sync is the lock object, set in the
        /// static constructor so it exists before the first GetInstance call.
        /// </summary>
        private static InputMetadataLoader _instance;
        private static object _sync;
        /// <summary>
        /// Filled by GetRootFolder on its first call; null means the folder has not been resolved
        /// yet.
        /// </summary>
        private string rootFolder;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static InputMetadataLoader()
        {
            _sync = new object();
        }

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static InputMetadataLoader GetInstance()
        {
            // The outer test skips the lock once the instance exists; the inner test stops two
            // threads that both passed the outer test from each creating an instance.
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new InputMetadataLoader();
                    }
                }
            }
            return _instance;
        }
        
        /// <summary>
        /// 获取根目录
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetRootFolder()
        {
            // ZENSANIA.Environment.BaseDirectory is read only once, and later calls return the
            // stored value.
            if (rootFolder == null)
            {
                rootFolder = ZENSANIA.Environment.BaseDirectory;
            }
            return rootFolder;
        }

        /// <summary>
        /// 获取脚本目录
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetScriptsFolder()
        {
            // The scripts folder is the root folder joined with a fixed subfolder name taken from
            // the lookup table.
            return Path.Combine(GetRootFolder(), CryptoHelper.LookupString(48));
        }

        /// <summary>
        /// 获取一个输入
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object LoadData(Guid inputid, InputMetadata inputmeta, string filterString)
        {
            // The script path is taken only when UseScript is set and Script is non-empty;
            // UseScript with an empty script falls back to the database query.
            if (inputmeta.UseScript && !string.IsNullOrEmpty(inputmeta.Script))
            {
                return LoadDataFromScript(inputid, inputmeta, filterString);
            }
            return QueryDatabase(inputid, inputmeta, filterString);
        }

        /// <summary>
        /// 通过数据实例构造输入
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object QueryDatabase(Guid inputid, InputMetadata inputmeta, string filterString)
        {
            if (inputmeta == null)
                return null;
            // GeTData supplies the entity Type, which is used both for the column metadata and for
            // the element type of the returned list.
            Type entityType = inputmeta.GeTData(); 
            // Only enabled condition names are kept, and they are then matched against the
            // columns' PropertyName, so a condition naming no column adds nothing.
            List<string> conditionNames = (from c in inputmeta.Conditions where c.Enable select c.Name).ToList<string>();
            ReadOnlyCollection<Column> columns = DataEntityExtensions.GetColumnMetaData(entityType);
            List<Column> queryColumns = (from p in columns
                                         where conditionNames.Contains(p.PropertyName)
                                         select p).ToList<Column>();
            // An entity instance is created only to obtain a Condition bound to this entity type.
            IDataEntity entity = Activator.CreateInstance(entityType) as IDataEntity;
            Condition queryCondition = entity.CreateCondition();
            // Each matched column adds a match of filterString on the column's Name, joined with
            // Or, so a row qualifies when any condition column matches. The condition's Type
            // chooses Like, RightLike, or LeftLike for any other value. For example, with
            // conditions on two columns a row passes when either column matches.
            foreach (Column col in queryColumns)
            {
                InputMetadata.ConditionColumn conditionColumn = inputmeta.Conditions.Where((InputMetadata.ConditionColumn p) =>
                {
                    return p.Name == col.PropertyName;
                }).FirstOrDefault<InputMetadata.ConditionColumn>();
                if (string.Compare(conditionColumn.Type, CryptoHelper.LookupString(768)) == 0)
                {
                    queryCondition.AddElement(col.Name, filterString, ElementType.Like, ElementCombineType.Or);
                }
                else if (string.Compare(conditionColumn.Type, CryptoHelper.LookupString(788)) == 0)
                {
                    queryCondition.AddElement(col.Name, filterString, ElementType.RightLike, ElementCombineType.Or);
                }
                else
                {
                    queryCondition.AddElement(col.Name, filterString, ElementType.LeftLike, ElementCombineType.Or);
                }
            }
            // Filters are kept only when they are enabled and name a column by Property.Name.
            List<InputMetadata.FilterColumn> queryFilters = (from p in inputmeta.Filters
                                                             where p.Enable && columns.Select(c => c.Property.Name).Contains(p.Name)
                                                             select p).ToList<InputMetadata.FilterColumn>();
            int curCount;
            if (queryFilters.Count > 0)
            {
                // The Or-joined text match built so far is set aside, a fresh condition receives
                // the filter clauses, and the set-aside condition is then attached to it as a
                // nested condition.
                Condition subQueryCondition = queryCondition;
                queryCondition = entity.CreateCondition();
                // curCount gives every SQL where item a distinct key: three filters produce keys
                // formatted from 0, 1 and 2.
                curCount = 0;
                foreach (InputMetadata.FilterColumn filter in queryFilters)
                {
                    Column conditionColumn = (from p in columns
                                             where p.Property.Name == filter.Name
                                             select p).FirstOrDefault<Column>();
                    if (conditionColumn != null)
                    {
                        bool isNameColumn = false;
                        if (conditionColumn.Property != null)
                        {
                            Type conditionColumnType = conditionColumn.Property.PropertyType;
                            // String, DateTime and char columns use one where-clause template and
                            // all other types use another; both are filled with the column Name,
                            // the filter Type and the filter Value.
                            if ((conditionColumnType == typeof(string)) || (conditionColumnType == typeof(DateTime)) || (conditionColumnType == typeof(char)))
                            {
                                isNameColumn = true;
                            }
                        }
                        if (isNameColumn)
                        {
                            queryCondition.AddElement(string.Format(CryptoHelper.LookupString(808), curCount++), string.Format(CryptoHelper.LookupString(822), conditionColumn.Name, filter.Type, filter.Value), ElementType.SQLWhereItem);
                        }
                        else
                        {
                            queryCondition.AddElement(string.Format(CryptoHelper.LookupString(808), curCount++), string.Format(CryptoHelper.LookupString(848), conditionColumn.Name, filter.Type, filter.Value), ElementType.SQLWhereItem);
                        }
                    }
                }
                queryCondition.AddCondition(subQueryCondition); 
            }
            // Sorts are kept when enabled and naming a column. Each one adds an order element
            // whose flag is true when the sort Type equals a fixed lookup string.
            List<InputMetadata.SortColumn> validSorts = (from p in inputmeta.Sorts
                                                          where p.Enable && columns.Select(c => c.Property.Name).Contains(p.Name)
                                                          select p).ToList<InputMetadata.SortColumn>();
            if (validSorts.Count > 0)
            {
                foreach (InputMetadata.SortColumn sortColumn in validSorts)
                {
                    Column orderColumn = (from p in columns
                                          where p.Property.Name == sortColumn.Name
                                          select p).FirstOrDefault<Column>();
                    if (orderColumn != null)
                    {
                        queryCondition.AddOrderElement(orderColumn.Name, sortColumn.Type == CryptoHelper.LookupString(870));
                    }
                }
            }
            // The query goes through ICacheService with DataType, the built condition, and Top as
            // the row limit.
            object result = ServiceContainer.GetService<ICacheService>().GetData(inputmeta.DataType, queryCondition, inputmeta.Top);
            // The result is copied into a new List of the entity type, so the caller always gets a
            // typed list whatever IList the service returned.
            IList retList = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { inputmeta.GeTData() })) as IList;
            foreach (object item in (result as IList))
            {
                retList.Add(item);
            }
            return retList;
        }

        /// <summary>
        /// 通过脚本构造输入
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object LoadDataFromScript(Guid inputid, InputMetadata inputmeta, string filterString)
        {
            if (inputmeta == null)
                return null;
            Type entityType = inputmeta.GeTData(); 
            Condition queryCondition = (Activator.CreateInstance(entityType) as IDataEntity).CreateCondition();
            // A fresh engine is used for each call. The script is loaded, then a function named by
            // a lookup string is called with filterString, and its first return value, as a
            // string, becomes a single condition element on a fixed field.
            ILuaEngine luaEngine = LuaFramework.GetLuaEngine();
            try
            {
                luaEngine.DoString(inputmeta.Script);
                string filterValue = ((object[])luaEngine.Invoke(CryptoHelper.LookupString(878), new object[] { filterString }))[0].ToString();
                queryCondition.AddElement(CryptoHelper.LookupString(892), filterValue);
            }
            catch (Exception e) 
            {
                // Any failure while loading or calling the script logs the input's Name and
                // InputID followed by the exception, and returns null instead of throwing; the
                // finally block still disposes the engine.
                Logger.Error(string.Format(CryptoHelper.LookupString(902), inputmeta.Name, inputmeta.InputID));
                Logger.Error(e);
                return null;
            }
            finally
            {
                if (luaEngine != null)
                {
                    luaEngine.Dispose();
                }
            }
            // This is the same fetch and typed copy as QueryDatabase, limited by Top.
            object result = ServiceContainer.GetService<ICacheService>().GetData(inputmeta.DataType, queryCondition, inputmeta.Top);
            IList valueList = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { inputmeta.GeTData() })) as IList;
            foreach (var item in (result as IList))
            {
                valueList.Add(item);
            }
            return valueList; 
        }

        /// <summary>
        /// 获取输入的值
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object LoadEntity(Guid inputid, object inputValue)
        {
            // Metadata comes from MetadataCache2 by id. Missing metadata, an empty ValueField, or
            // no column whose property is named ValueField all give null.
            InputMetadata inputmeta = MetadataCache2.GetMetadata(inputid);
            if (inputmeta == null)
                return null;
            if (string.IsNullOrEmpty(inputmeta.ValueField))
                return null;
            Type entityType = inputmeta.GeTData(); 
            IDataEntity entity = Activator.CreateInstance(entityType) as IDataEntity; 
            Condition condition = entity.CreateCondition(); 
            Column col = (from p in DataEntityExtensions.GetColumnMetaData(entityType)
                          where p.Property.Name == inputmeta.ValueField
                          select p).FirstOrDefault<Column>();
            if (col == null)
                return null;
            // With UseCached set and a non-empty UpdateField, the row is searched only in the
            // filtered cached rows, and a miss returns null without querying. object.Equals needs
            // matching runtime types, so a boxed int 5 does not match a long 5.
            if (inputmeta.UseCached && (inputmeta.UpdateField.Length > 0))
            {
                IList list = GetInstance().GetCachedMetadataRows(inputid) as IList;
                if (list == null)
                    return null;
                foreach (IDataEntity item in list)
                {
                    if (object.Equals(item.GetValue(col), inputValue))
                    {
                        return item;
                    }
                }
                return null;
            }
            // Otherwise one equality element on the column is queried with a limit of 1, and the
            // first row is returned, or null when nothing comes back.
            condition.AddElement(col.Name, inputValue);
            IList inputValueList = ServiceContainer.GetService<ICacheService>().GetData(inputmeta.DataType, condition, 1) as IList;
            if (inputValueList.Count <= 0)
                return null;
            return inputValueList[0]; 
        }
        
        /// <summary>
        /// 得到一个输入
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object GetCachedMetadataRows(Guid inputid)
        {
            InputMetadata inputmeta = MetadataCache2.GetMetadata(inputid);
            if (inputmeta == null)
                return null;
            // The entity type's cached list is read with Cache.Get, and null is returned when the
            // metadata or the cache entry is missing. The same list object is then filtered in
            // place by ApplyFilters and returned.
            object dataSource = Cache.Get(inputmeta.GeTData());
            if (dataSource == null)
                return null;
            IList list = (IList)dataSource;
            ApplyFilters(inputmeta, list);
            return list;
        }

        #region process functions

        /// <summary>
        /// 根据筛选条件获取列表
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ApplyFilters(InputMetadata inputmeta, IList list)
        {
            // An empty list, or metadata with no enabled filters, leaves the list unchanged.
            if (list.Count <= 0)
                return;
            if ((from p in inputmeta.Filters
                 where p.Enable
                 select p).Count<InputMetadata.FilterColumn>() <= 0)
                return;
            // Only enabled filters with a non-empty Value take part. The first row's GetColumns
            // supplies the columns that are then applied to every row.
            List<string> filterNames = (from p in inputmeta.Filters
                                        where p.Enable && p.Value != null && p.Value != string.Empty
                                        select p.Name).ToList<string>();
            List<Column> filterColumns = (from p in (list[0] as IDataEntity).GetColumns()
                                          where filterNames.Contains(p.PropertyName)
                                          select p).ToList<Column>();
            // The columns are cloned because Tag is written below to hold the converted filter
            // value, so those writes land on the clones.
            List<Column> clonedColumns = new List<Column>();
            foreach (Column col in filterColumns)
            {
                clonedColumns.Add(col.Clone());
            }
            filterColumns = clonedColumns;
            if (filterColumns.Count <= 0)
                return;
            foreach (Column col in filterColumns)
            {
                // The filter is found by Property.Name, and its Value is converted to the
                // property's type. A conversion that throws, such as "abc" for an int column, is
                // swallowed and leaves Tag unset by this step.
                string filterValue = inputmeta.Filters.Where((InputMetadata.FilterColumn p) =>
                {
                    return p.Name == col.Property.Name;
                }).FirstOrDefault<InputMetadata.FilterColumn>().Value;
                try
                {
                    col.Tag = Convert.ChangeType(filterValue, col.Property.PropertyType);
                }
                catch
                {
                }
            }
            // Columns without a converted Tag are dropped, so a filter that could not be converted
            // is ignored rather than removing every row.
            filterColumns = (from p in filterColumns
                             where p.Tag != null
                             select p).ToList<Column>();
            if (filterColumns.Count <= 0)
                return;
            // The loop walks backwards so that RemoveAt does not shift rows not yet visited. A row
            // stays only when every filter column equals its Tag: with filters Status=1 and
            // Type=2, only rows having both values remain.
            for (int index = list.Count - 1; index >= 0; index--)
            {
                IDataEntity entity = list[index] as IDataEntity;
                bool matched = true;
                foreach (Column col in filterColumns)
                {
                    if (!object.Equals(entity.GetValue(col), col.Tag))
                    {
                        matched = false;
                        break;
                    }
                }
                if (!matched)
                {
                    list.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Returns the entity's columns flagged PrimaryKey in GetColumns order, or an empty list
        /// when none are flagged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<Column> GetKeyColumns(IDataEntity entity)
        {
            List<Column> retList = new List<Column>();
            foreach (Column col in entity.GetColumns())
            {
                if (col.PrimaryKey)
                {
                    retList.Add(col);
                }
            }
            return retList;
        }
        #endregion

    }
}
