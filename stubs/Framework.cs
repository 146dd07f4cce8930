// Stand-ins for small parts of the maker's framework: ZENSANIA.Environment, the logger
// (ZENSANIA.Loggers, to standard error), the worker contract and lock (ZENSANIA.Threading) and
// the XML helpers (ZENSANIA.Serialization, on System.Xml.Serialization).
using System;
using System.IO;

namespace ZENSANIA
{
    public static class Environment
    {
        public static DateTime NowTime
        {
            get { return DateTime.Now; }
        }

        /// <summary>The program's folder.</summary>
        public static string BaseDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>A hash of the program's folder that stays the same from run to run.</summary>
        public static int HashCode
        {
            get
            {
                int hash = 17;
                foreach (char c in BaseDirectory)
                    hash = unchecked(hash * 31 + c);
                return hash;
            }
        }
    }
}

namespace ZENSANIA.Loggers
{
    public static class Logger
    {
        public static void Warn(string message)
        {
            Console.Error.WriteLine("WARN " + message);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        public static void Error(Exception exception)
        {
            Console.Error.WriteLine("ERROR " + exception);
        }
    }
}

namespace ZENSANIA.Threading
{
    public interface IWorkerEngine
    {
        void Initialize();
        void Start();
        void Stop();
    }

    public class ThreadSafeObject<T>
    {
        private readonly object sync = new object();
        private T value;

        public ThreadSafeObject(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { lock (sync) return value; }
        }
    }
}

namespace ZENSANIA.Serialization
{
    public static class SerializeHelper
    {
        public static string SerializeXml<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeXml<T>(string xml)
        {
            return XmlSerializer.Deserialize<T>(xml);
        }
    }

    public static class XmlSerializer
    {
        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
