// Stand-in for the maker's service container (ZENSANIA.Services) and class provider
// (ZENSANIA.Objects): both look among the program's loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZENSANIA.Services
{
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// The one instance of the service; for an interface, of its one implementation among
        /// the loaded assemblies.
        /// </summary>
        public static object GetService(Type serviceType)
        {
            lock (services)
            {
                object service;
                if (!services.TryGetValue(serviceType, out service))
                {
                    Type implementation = serviceType;
                    if (serviceType.IsInterface)
                        implementation = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                            .Single(t => t.IsClass && !t.IsAbstract && serviceType.IsAssignableFrom(t));
                    service = Activator.CreateInstance(implementation, true);
                    services.Add(serviceType, service);
                }
                return service;
            }
        }

        public static T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        private static Type[] Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException)
            {
                return new Type[0];
            }
        }
    }
}

namespace ZENSANIA.Objects
{
    public static class ClassProvider
    {
        public static Type GetType(string nameSpace, string name)
        {
            return FindType(nameSpace + "." + name);
        }

        internal static Type FindType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }
    }
}
