// Stand-in for the maker's ZENSANIA.Metadatas: the input metadata that the metadata service hands
// out as XML. It holds only the members that the library reads and writes.
using System;
using System.Collections.Generic;
using ZENSANIA.Objects;

namespace ZENSANIA.Metadatas
{
    public class InputMetadata
    {
        public Guid InputID { get; set; }
        public string Name { get; set; }
        /// <summary>Full name of the entity type that the rows are made of.</summary>
        public string DataType { get; set; }
        public string ValueField { get; set; }
        public string TextField { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>Minutes after which the metadata is fetched again.</summary>
        public int UpdateCycle { get; set; }
        public string FontName { get; set; }
        public decimal FontSize { get; set; }
        public bool UseScript { get; set; }
        public string Script { get; set; }
        public bool UseCached { get; set; }
        public string UpdateField { get; set; } = string.Empty;
        public List<InputColumn> Columns { get; set; } = new List<InputColumn>();
        public List<ConditionColumn> Conditions { get; set; } = new List<ConditionColumn>();
        public List<FilterColumn> Filters { get; set; } = new List<FilterColumn>();
        public List<SortColumn> Sorts { get; set; } = new List<SortColumn>();

        /// <summary>The entity type that DataType names, among the loaded assemblies.</summary>
        public Type GeTData()
        {
            return ClassProvider.FindType(DataType);
        }

        public class InputColumn
        {
            public string Name { get; set; }
            public string Caption { get; set; }
            public int Index { get; set; }
            public bool Visible { get; set; }
            public int Width { get; set; }
            public string Format { get; set; }
        }

        public class ConditionColumn
        {
            public string Name { get; set; }
            public bool Enable { get; set; }
            public string Type { get; set; }
        }

        public class FilterColumn
        {
            public string Name { get; set; }
            public bool Enable { get; set; }
            public string Type { get; set; }
            public string Value { get; set; }
        }

        public class SortColumn
        {
            public string Name { get; set; }
            public bool Enable { get; set; }
            public string Type { get; set; }
        }
    }
}
