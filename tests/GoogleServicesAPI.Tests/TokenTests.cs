/*
 * Checks how GooglePlusClient derives AccessTokenExpiry and Authorized from stored token values
 * alone. The class is outside the server collection.
 */
using System;
using GoogleServicesAPI.Plus;
using Xunit;

namespace GoogleServicesAPI.Tests
{
    public class TokenTests
    {
        [Fact]
        public void StoredTokenLifetimeIsFlooredToWholeSeconds()
        {
            var issued = new DateTime(2026, 1, 1, 10, 0, 0);
            // The token is issued at 10:00:00 and expires 3599.6 s later; the lifetime is expected
            // to drop the 0.6 s, giving 10:59:59.
            var client = new GooglePlusClient("id", "secret", "access", null, issued, issued.AddSeconds(3599.6));

            Assert.Equal(issued.AddSeconds(3599), client.AccessTokenExpiry);
        }

        [Fact]
        public void ExpiryBeforeIssueLeavesTheLifetimeUnknown()
        {
            var issued = new DateTime(2026, 1, 1, 10, 0, 0);
            var client = new GooglePlusClient("id", "secret", "access", null, issued, issued.AddSeconds(-1));

            Assert.Null(client.AccessTokenExpiry);
        }

        [Fact]
        public void NoTokenIsNotAuthorized()
        {
            var client = new GooglePlusClient("id", "secret");

            Assert.False(client.Authorized);
            Assert.Null(client.LastException);
        }
    }
}
