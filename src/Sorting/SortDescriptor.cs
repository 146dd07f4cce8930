/*
 * Names one property to sort by and whether that sort is descending; a new descriptor sorts
 * ascending because the flag defaults to false.
 */
namespace Sorting
{
    class SortDescriptor
    {
        private string name;
        private bool descending;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool IsDescending()
        {
            return descending;
        }

        public void SetDescending(bool value)
        {
            descending = value;
        }
    }
}
