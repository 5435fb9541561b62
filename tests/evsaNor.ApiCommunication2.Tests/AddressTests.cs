/*
 * Checks that GetFullAddress joins the base address, the optional prefix and the relative path
 * with single slashes.
 */
using Xunit;

namespace evsaNor.ApiCommunication2.Tests
{
    public class AddressTests
    {
        [Fact]
        public void FullAddressUsesApiPrefixWhenGivenElseBaseAddress()
        {
            using (var client = new WebApiHttpClient("http://127.0.0.1:5080", "api/v0.0"))
                Assert.Equal("http://127.0.0.1:5080/api/v0.0/users/5", client.GetFullAddress("users/5"));

            // The prefix lives in static state, so it is cleared before a client is built without
            // one.
            ApiRequestManager.SetApiAddress(null);
            using (var client = new WebApiHttpClient("http://127.0.0.1:5080"))
                Assert.Equal("http://127.0.0.1:5080/users", client.GetFullAddress("users"));
        }
    }
}
