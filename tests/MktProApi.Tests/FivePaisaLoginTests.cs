/*
 * Checks the login redirect built from the configured API key, and the callback's plain-text
 * refusal when no request token is given.
 */
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MktProApi.Tests
{
    public class FivePaisaLoginTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public FivePaisaLoginTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task Login_RedirectsToTheVendorPageWithTheKeyAndCallback()
        {
            // WithWebHostBuilder gives a separate host with FivePaisa:APIKey set to TESTKEY.
            // Auto-redirect is off so that the redirect answer itself can be inspected.
            var client = _factory.WithWebHostBuilder(b => b.UseSetting("FivePaisa:APIKey", "TESTKEY"))
                .CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            var response = await client.GetAsync("/api/fivepaisa/login");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var location = response.Headers.Location!.ToString();
            // The trailing & checks that the key ends there and is followed by another query
            // parameter, not that it is merely the start of a longer value.
            Assert.Contains("VendorKey=TESTKEY&", location);
            Assert.Contains("ResponseURL=https://localhost:7212/api/fivepaisa/callback", location);
        }

        [Fact]
        public async Task Callback_WithoutRequestToken_IsBadRequest()
        {
            var response = await _factory.CreateClient().GetAsync("/api/fivepaisa/callback");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Request Token is missing", await response.Content.ReadAsStringAsync());
        }
    }
}
