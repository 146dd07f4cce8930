// Stand-in for the maker's metadata service (Local.DataMetadataProxy): it serves the files
// Metadata/<id>.xml of the program's folder.
using System;
using System.IO;

namespace Local
{
    public class DataMetadataProxy
    {
        /// <summary>The metadata's XML when its file changed after since, else "".</summary>
        public string LoadMetadata(Guid id, DateTime since)
        {
            string fileName = Path.Combine(ZENSANIA.Environment.BaseDirectory, "Metadata", id + ".xml");
            if (File.Exists(fileName) && File.GetLastWriteTime(fileName) > since)
                return File.ReadAllText(fileName);
            return "";
        }
    }
}
