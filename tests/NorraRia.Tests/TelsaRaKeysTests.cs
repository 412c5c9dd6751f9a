namespace NorraRia.Tests
{
    public class TelsaRaKeysTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public TelsaRaKeysTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task KeyPairIsAnsweredAsPrivateThenPublicXml()
        {
            // The answer is the private key XML, then '|', then the public key XML. Only the
            // private half carries the <D> element.
            string keys = await _app.CreateClient().GetStringAsync("/api/v1/Keys/GetKeys");
            string[] parts = keys.Split('|');
            Assert.Equal(2, parts.Length);
            Assert.Contains("<D>", parts[0]);
            Assert.DoesNotContain("<D>", parts[1]);
            using System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create();
            // The public half on its own must load into RSA, and the key must be 2048 bits.
            rsa.FromXmlString(parts[1]);
            Assert.Equal(2048, rsa.KeySize);
        }
    }
}
