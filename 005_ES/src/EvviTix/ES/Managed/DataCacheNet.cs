using ESObjects;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The engine's cache for one named connection, set up from the same configuration as the
    /// logger.
    /// </summary>
    public class DataCacheNet
    {
        private readonly LanguageNet _language;
        private readonly LoggerNet _logger;

        public DataCacheNet(LanguageNet language, LoggerNet logger)
        {
            _language = language;
            _logger = logger;
        }

        public ESConfig Config { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Binds the cache to a configuration and a connection name, such as "Default".
        /// </summary>
        public void Initialize(ConfigNet config, string name)
        {
            Config = config.GetESConfig();
            Name = name;
        }
    }
}
