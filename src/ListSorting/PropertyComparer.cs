/*
 * Orders entities by a list of sort descriptors, one property at a time. For each descriptor,
 * Compare looks up the property by name, reads it from both entities and compares the two values.
 * The first field that differs decides the order, and later fields only break ties. Property
 * metadata for the entity type is fetched once and reused.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using ZENSANIA.Data.ORM;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace ListSorting
{
    class PropertyComparer<TEntity> : IComparer<TEntity> where TEntity : IDataEntity
    {
        private PropertyDescriptorCollection properties;
        private List<Sorting.SortDescriptor> sortFields;

        public PropertyComparer(List<Sorting.SortDescriptor> sortFields)
        {
            this.SortFields = sortFields;
        }

        private List<Sorting.SortDescriptor> SortFields
        {
            get
            {
                return this.sortFields;
            }
            set
            {
                this.sortFields = value;
            }
        }

        /// <summary>
        /// Finds the property by exact, case-sensitive name with a linear scan, and returns null
        /// when the type has no such property.
        /// </summary>
        private PropertyDescriptor GetPropertyDescriptor(string key)
        {
            if (properties == null)
            {
                properties = TypeDescriptor.GetProperties(typeof(TEntity));
            }
            // 对传入键值进行比较，如果与属性名相同，返回该属性描述符
            foreach (PropertyDescriptor prop in properties)
            {
                if ((prop.Name == key))
                {
                    return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Ascending fields compare the first argument to the second, descending fields the second
        /// to the first.
        /// </summary>
        public int Compare(TEntity x, TEntity y)
        {
            int result = 0;

            // Example: with Age ascending then Name descending, two entities aged 30 tie on Age,
            // so the result comes from comparing y's Name to x's.
            foreach (Sorting.SortDescriptor sortField in SortFields)
            {
                PropertyDescriptor propertyDescriptor = this.GetPropertyDescriptor(sortField.Name);
                // A descriptor that names no property counts as equal, and the next field is
                // tried.
                if (propertyDescriptor == null)
                {
                    result = 0;
                    continue;
                }
                if (sortField.IsDescending())
                {
                    result = CompareField(propertyDescriptor.GetValue(y), propertyDescriptor.GetValue(x));
                }
                else
                {
                    result = CompareField(propertyDescriptor.GetValue(x), propertyDescriptor.GetValue(y));
                }
                if (result != 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Null sorts before any non-null value, and two nulls are equal; for example, (null, 5)
        /// gives -1 and (5, null) gives 1.
        /// </summary>
        private static int CompareField(object a, object b)
        {
            // If both values are NULL
            if (a == null)
            {
                if (null == b)
                {
                    return 0;
                }
                return -1;
            }
            else if (null == b)
            {
                return 1;
            }
            // If the value is comparable
            if (a is IComparable)
            {
                return ((IComparable)a).CompareTo(b);
            }
            else if (b is IComparable)
            {
                // Only b is comparable, so the comparison runs from b's side and its sign is turned
                // back to (a, b).
                return -((IComparable)b).CompareTo(a);
            }
            else
            {
                // Neither value is comparable, so their string forms are compared.
                return a.ToString().CompareTo(b.ToString());
            }
        }
    }
}
