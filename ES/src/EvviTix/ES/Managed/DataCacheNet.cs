namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The engine's cache for one named connection. It keeps nothing: every call asks the server.
    /// </summary>
    public class DataCacheNet
    {
        public DataCacheNet(LanguageNet language, LoggerNet logger)
        {
        }

        /// <summary>
        /// Sets the cache up for a configuration and a connection name, such as "Default".
        /// </summary>
        public void Initialize(ConfigNet config, string name)
        {
        }
    }
}
