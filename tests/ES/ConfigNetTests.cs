using ESObjects;
using EvviTix.ES.Managed;
using Xunit;

namespace Backend.Tests.ES
{
    public class ConfigNetTests
    {
        [Fact]
        public void HandsBackTheConfigItWasGiven()
        {
            ESConfig config = new ESConfig { LanguagePath = "lang" };

            Assert.Same(config, new ConfigNet(config).GetESConfig());
        }
    }
}
