/*
 * Entity with three string properties: Code, Name and City.
 */
using ZENSANIA.Data.ORM;

namespace Example
{
    public class Customer : DataEntity
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }
}
