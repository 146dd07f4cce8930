// Stand-in for the maker's data service and client cache (ZENSANIA.Data.Caching): the database is
// SQLite in memory, built from Data.sql in the program's folder on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using ZENSANIA.Data.ORM;
using ZENSANIA.Objects;
using ZENSANIA.Services;

namespace ZENSANIA.Data.Caching
{
    public interface ICacheService
    {
        /// <summary>
        /// Rows of the entity type that dataType names, matching the condition, at most top of
        /// them when top is above zero.
        /// </summary>
        object GetData(string dataType, Condition condition, int top);
    }

    public static class Cache
    {
        /// <summary>A fresh list of all the entity's rows.</summary>
        public static object Get(Type entityType)
        {
            return ServiceContainer.GetService<ICacheService>().GetData(entityType.FullName, new Condition(), 0);
        }
    }

    internal class SqliteCacheService : ICacheService
    {
        private SqliteConnection connection;

        public object GetData(string dataType, Condition condition, int top)
        {
            Type entityType = ClassProvider.FindType(dataType);
            ColumnCollection columns = entityType.GetColumnMetaData();
            IList rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(entityType));
            lock (this)
            {
                using (SqliteCommand command = Open().CreateCommand())
                {
                    StringBuilder sql = new StringBuilder("SELECT * FROM \"" + entityType.Name + "\"");
                    string where = Where(condition, command);
                    if (where.Length > 0)
                        sql.Append(" WHERE ").Append(where);
                    if (condition.Orders.Count > 0)
                        sql.Append(" ORDER BY ").Append(string.Join(", ", condition.Orders.Select(o => "\"" + o.Key + "\"" + (o.Value ? " DESC" : ""))));
                    if (top > 0)
                        sql.Append(" LIMIT ").Append(top);
                    command.CommandText = sql.ToString();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        Column[] fields = Enumerable.Range(0, reader.FieldCount).Select(i =>
                            columns.FirstOrDefault(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase))).ToArray();
                        while (reader.Read())
                        {
                            object entity = Activator.CreateInstance(entityType);
                            for (int i = 0; i < fields.Length; i++)
                            {
                                Column column = fields[i];
                                if (column == null || reader.IsDBNull(i))
                                    continue;
                                Type type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                                column.Property.SetValue(entity, Convert.ChangeType(reader.GetValue(i), type), null);
                            }
                            rows.Add(entity);
                        }
                    }
                }
            }
            return rows;
        }

        private SqliteConnection Open()
        {
            if (connection == null)
            {
                connection = new SqliteConnection("Data Source=:memory:");
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(Environment.BaseDirectory, "Data.sql"));
                    command.ExecuteNonQuery();
                }
            }
            return connection;
        }

        /// <summary>
        /// The condition as SQL text; its values become the command's parameters.
        /// </summary>
        private static string Where(Condition condition, SqliteCommand command)
        {
            StringBuilder sql = new StringBuilder();
            foreach (Condition.Element element in condition.Elements)
            {
                string text;
                if (element.Condition != null)
                {
                    text = Where(element.Condition, command);
                    if (text.Length == 0)
                        continue;
                    text = "(" + text + ")";
                }
                else if (element.Type == ElementType.SQLWhereItem)
                    text = Convert.ToString(element.Value);
                else
                {
                    string name = "@p" + command.Parameters.Count;
                    object value = element.Value;
                    if (element.Type == ElementType.Like)
                        value = "%" + value + "%";
                    else if (element.Type == ElementType.LeftLike)
                        value = value + "%";
                    else if (element.Type == ElementType.RightLike)
                        value = "%" + value;
                    command.Parameters.AddWithValue(name, value);
                    text = "\"" + element.Name + "\"" + (element.Type == ElementType.Equal ? " = " : " LIKE ") + name;
                }
                if (sql.Length > 0)
                    sql.Append(element.CombineType == ElementCombineType.Or ? " OR " : " AND ");
                sql.Append(text);
            }
            return sql.ToString();
        }
    }
}
