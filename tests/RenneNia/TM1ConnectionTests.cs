/*
 * Setting Password fills PasswordEncrypted with different text, and a new connection given only
 * that text reads the same password back, so decryption needs nothing from the first instance.
 */
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class TM1ConnectionTests
    {
        [Fact]
        public void PasswordIsStoredEncryptedAndReadBack()
        {
            TM1Connection connection = new TM1Connection();
            connection.Password = "apple";

            Assert.NotEqual("apple", connection.PasswordEncrypted);

            TM1Connection copy = new TM1Connection { PasswordEncrypted = connection.PasswordEncrypted };
            Assert.Equal("apple", copy.Password);
        }
    }
}
