using System.Collections.Generic;

namespace Encore.DI
{
    /// <summary>
    /// Holds the objects that the caller registers by name, such as its data access objects.
    /// </summary>
    public static class DIContext
    {
        private static readonly IDictionary<string, object> _objects = new Dictionary<string, object>();

        /// <summary>
        /// Registers the object under the name, replacing any object registered before under it.
        /// </summary>
        public static void RegisterObject(string name, object value)
        {
            _objects[name] = value;
        }

        /// <summary>
        /// Returns the object registered under the name. An unknown name throws KeyNotFoundException.
        /// </summary>
        public static object GetObject(string name)
        {
            return _objects[name];
        }
    }
}
