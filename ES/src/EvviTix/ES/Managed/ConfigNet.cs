using ESObjects;

namespace EvviTix.ES.Managed
{
    /// <summary>
    /// Holds the configuration that the language, logger, cache and API objects are set up
    /// from.
    /// </summary>
    public class ConfigNet
    {
        private readonly ESConfig _config;

        public ConfigNet(ESConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// The configuration given to the constructor, the same object, so a change made through
        /// it is seen by everyone set up from this ConfigNet.
        /// </summary>
        public ESConfig GetESConfig()
        {
            return _config;
        }
    }
}
