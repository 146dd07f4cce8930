// Stand-in for the maker's ORM, ZENSANIA.Data.ORM: entities whose columns are their public
// properties, and the query conditions that the data service turns into SQL.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace ZENSANIA.Data.ORM
{
    public interface IGetValue
    {
        object GetValue(Column column);
    }

    public interface IBaseDataEntity
    {
        ColumnCollection GetColumns();
    }

    public interface IDataEntity : IBaseDataEntity, IGetValue
    {
        object this[Column column] { get; }

        Condition CreateCondition();
    }

    /// <summary>
    /// Base of the callers' entities: each public property is a column of the same name.
    /// </summary>
    public abstract class DataEntity : IDataEntity
    {
        public object this[Column column]
        {
            get { return GetValue(column); }
        }

        public ColumnCollection GetColumns()
        {
            return GetType().GetColumnMetaData();
        }

        public object GetValue(Column column)
        {
            return column.Property.GetValue(this, null);
        }

        public Condition CreateCondition()
        {
            return new Condition();
        }
    }

    public class Column
    {
        public Column(PropertyInfo property)
        {
            Property = property;
        }

        public PropertyInfo Property { get; private set; }

        public string PropertyName
        {
            get { return Property.Name; }
        }

        /// <summary>The column's name in the database.</summary>
        public string Name
        {
            get { return Property.Name; }
        }

        public bool PrimaryKey { get; set; }

        public object Tag { get; set; }

        public Column Clone()
        {
            return (Column)MemberwiseClone();
        }
    }

    public class ColumnCollection : ReadOnlyCollection<Column>
    {
        public ColumnCollection(IList<Column> columns) : base(columns)
        {
        }
    }

    public static class DataEntityExtensions
    {
        public static ColumnCollection GetColumnMetaData(this Type entityType)
        {
            return new ColumnCollection(entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0).Select(p => new Column(p)).ToList());
        }
    }

    public enum ElementType
    {
        Equal,
        Like,
        LeftLike,
        RightLike,
        SQLWhereItem
    }

    public enum ElementCombineType
    {
        And,
        Or
    }

    /// <summary>
    /// A WHERE clause: elements and nested conditions, each joined to what precedes it by its own
    /// combine type, and the order columns.
    /// </summary>
    public class Condition
    {
        internal class Element
        {
            public string Name;
            public object Value;
            public ElementType Type;
            public ElementCombineType CombineType;
            public Condition Condition;
        }

        internal readonly List<Element> Elements = new List<Element>();
        internal readonly List<KeyValuePair<string, bool>> Orders = new List<KeyValuePair<string, bool>>();

        public void AddElement(string name, object value)
        {
            AddElement(name, value, ElementType.Equal);
        }

        public void AddElement(string name, object value, ElementType type)
        {
            AddElement(name, value, type, ElementCombineType.And);
        }

        public void AddElement(string name, object value, ElementType type, ElementCombineType combineType)
        {
            Elements.Add(new Element { Name = name, Value = value, Type = type, CombineType = combineType });
        }

        public void AddCondition(Condition condition)
        {
            Elements.Add(new Element { Condition = condition, CombineType = ElementCombineType.And });
        }

        public void AddOrderElement(string name, bool descending)
        {
            Orders.Add(new KeyValuePair<string, bool>(name, descending));
        }
    }
}
