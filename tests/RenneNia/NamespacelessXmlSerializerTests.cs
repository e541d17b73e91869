/*
 * Round-trips a TM1Connection through NamespacelessXmlSerializer. Serialize returns a stream that
 * is read without seeking, so it comes back positioned at its start, with no XML declaration and
 * no xmlns attribute.
 */
using System.IO;
using System.Text;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class NamespacelessXmlSerializerTests
    {
        [Fact]
        public void WritesAndReadsXmlWithoutNamespaces()
        {
            string xml;
            using (Stream stream = NamespacelessXmlSerializer.Serialize(new TM1Connection { TM1Server = "Planning" }))
                xml = new StreamReader(stream).ReadToEnd();

            Assert.DoesNotContain("<?xml", xml);
            Assert.DoesNotContain("xmlns", xml);
            Assert.Contains("<TM1Server>Planning</TM1Server>", xml);

            // A namespace the document declares, and a root name the type does not know, are both read.
            string foreign = "<Server xmlns=\"urn:other\"><TM1Server>Sales</TM1Server></Server>";
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(foreign)))
            {
                // The third argument names the root element to accept, which is how Server maps
                // onto TM1Connection.
                var connection = (TM1Connection)NamespacelessXmlSerializer.Deserialize(stream, typeof(TM1Connection), "Server");
                Assert.Equal("Sales", connection.TM1Server);
            }
        }
    }
}
