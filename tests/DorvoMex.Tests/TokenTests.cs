using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace DorvoMex.Tests
{
    [Collection("host")]
    public class TokenTests
    {
        private readonly HostFixture host;

        public TokenTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void TokenSignedByAnotherKeyIsRefused()
        {
            // A fresh key the host never saw. Issuer, audience, claims and expiry are all valid,
            // so only the signature can cause the refusal.
            var key = new RsaSecurityKey(RSA.Create(2048));
            var jwt = new JwtSecurityToken(
                issuer: HostFixture.BaseUrl.TrimEnd('/'),
                audience: HostFixture.BaseUrl.TrimEnd('/'),
                claims: new[] { new Claim(ClaimTypes.Name, "someone@example.com"), new Claim("jti", Guid.NewGuid().ToString()) },
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.RsaSha256));
            var request = new HttpRequestMessage(HttpMethod.Get, "api/PreparationApi/getCurrentUser");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", new JwtSecurityTokenHandler().WriteToken(jwt));

            HttpResponseMessage response = host.Client.SendAsync(request).Result;

            // The response body is the failure message, shown when the status is not 401.
            Assert.True(response.StatusCode == HttpStatusCode.Unauthorized, response.Content.ReadAsStringAsync().Result);
        }
    }
}
