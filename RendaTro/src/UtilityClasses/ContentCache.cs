using System.Collections.Concurrent;

namespace RendaTro.UtilityClasses
{
    /// <summary>
    /// Objects read from a server, kept by server name and object hash so that they are read once;
    /// the parallel compare tasks may use it together.
    /// </summary>
    public static class ContentCache
    {
        private static readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// The object stored for the server and hash, or null.
        /// </summary>
        public static object Get(string serverName, int hashCode)
        {
            object item;
            _items.TryGetValue(GetKey(serverName, hashCode), out item);
            return item;
        }

        /// <summary>
        /// Stores the object, replacing any stored for the server and hash.
        /// </summary>
        public static void Store(string serverName, int hashCode, object item)
        {
            _items[GetKey(serverName, hashCode)] = item;
        }

        /// <summary>
        /// Forgets the object, so the next Get reads it from the server again.
        /// </summary>
        public static void Remove(string serverName, int hashCode)
        {
            object item;
            _items.TryRemove(GetKey(serverName, hashCode), out item);
        }

        private static string GetKey(string serverName, int hashCode)
        {
            return serverName + "|" + hashCode;
        }
    }
}
