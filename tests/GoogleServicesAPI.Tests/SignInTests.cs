/*
 * Exercises the OAuth flow of GooglePlusClient against the in-memory server: exchanging a code for
 * tokens, keeping the old token when an exchange fails, refreshing expired stored tokens, revoking
 * a grant, and falling back to a backup token endpoint. The server accepts each code only once.
 */
using System;
using GoogleServicesAPI.Plus;
using Xunit;
using static GoogleServicesAPI.Tests.ServerFixture;

namespace GoogleServicesAPI.Tests
{
    [Collection("server")]
    public class SignInTests
    {
        private readonly ServerFixture _fixture;

        public SignInTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheLinkShowsACodeThatAuthorizes()
        {
            var client = new GooglePlusClient(ClientId, ClientSecret);
            string link = client.GetAuthorizationUri();
            // A relative "auth" replaces whatever follows the last slash of OAuthServerUri, so the
            // link must begin with the server's authorization endpoint.
            Assert.StartsWith(new Uri(GoogleAuth.OAuthServerUri, "auth").AbsoluteUri, link);
            Assert.Contains("request_visible_actions=", link);

            Assert.True(client.Authorize(GetCode(client, "ann")));
            Assert.True(client.Authorized);
            Assert.Equal("ann", client.UserProfile.DisplayName);
            Assert.NotNull(client.RefreshToken);

            // A second Authorize with another person's code replaces the signed-in identity.
            Assert.True(client.Authorize(GetCode(client, "amy")));
            Assert.Equal("amy", client.UserProfile.DisplayName);
        }

        [Fact]
        public void AWrongOrUsedCodeKeepsTheEarlierToken()
        {
            var client = new GooglePlusClient(ClientId, ClientSecret);
            string code = GetCode(client, "ben");
            Assert.True(client.Authorize(code));
            string accessToken = client.AccessToken;

            // The server removes a code when it is exchanged, so reusing it gets invalid_grant,
            // and the client must report the error and keep its working token.
            Assert.False(client.Authorize(code));
            Assert.NotNull(client.LastException);
            Assert.Equal(accessToken, client.AccessToken);
            Assert.True(client.Authorized);
        }

        [Fact]
        public void StoredTokensAreRefreshedWhenExpired()
        {
            var first = SignIn(new GooglePlusClient(ClientId, ClientSecret), "cat");
            // The stored token was issued two hours ago with a one-hour life, so it expired an
            // hour ago, and the server never issued "expired". Only a refresh through the stored
            // refresh token can make the client authorized.
            DateTime issued = DateTime.UtcNow.AddHours(-2);

            var stored = new GooglePlusClient(ClientId, ClientSecret, "expired", first.RefreshToken, issued, issued.AddHours(1));
            Assert.True(stored.Authorized);
            Assert.NotEqual("expired", stored.AccessToken);
            Assert.Equal("cat", stored.GetDefaultProfile().DisplayName);

            var withoutRefresh = new GooglePlusClient(ClientId, ClientSecret, "expired", null, issued, issued.AddHours(1));
            Assert.False(withoutRefresh.Authorized);
        }

        [Fact]
        public void ARevokedGrantFailsLaterCalls()
        {
            var client = SignIn(new GooglePlusClient(ClientId, ClientSecret), "dan");

            string refreshToken = client.RefreshToken;
            Assert.NotNull(client.UserProfile);
            Assert.True(OnBlockedContext(() => client.RevokeToken()));
            Assert.False(client.Authorized);
            Assert.Null(client.UserProfile);
            Assert.Null(client.GetUserProfile("me"));
            // Revoking removed every refresh and access token of that account and client on the
            // server, so the saved refresh token no longer works.
            Assert.False(new GooglePlusClient(ClientId, ClientSecret, "expired", refreshToken, DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1)).Authorized);
        }

        [Fact]
        public void TheBackupTokenServerExchangesWhatThePrimaryRefuses()
        {
            var backupTokenServer = new Uri(GoogleAuth.OAuthServerUri, "token");
            // With wrong-secret, the primary call fails the client check. The server makes that
            // check before it consumes the code, so the same code is still good when the client
            // retries with the backup credentials.
            var client = new GooglePlusClient(ClientId, "wrong-secret", backupClientIdentifier: BackupClientId, backupClientSecret: BackupClientSecret, backupTokenServerUri: backupTokenServer);

            Assert.True(client.Authorize(GetCode(client, "eve")));
            Assert.Equal("eve", client.UserProfile.DisplayName);

            var withoutBackup = new GooglePlusClient(ClientId, "wrong-secret");
            Assert.False(withoutBackup.Authorize(GetCode(withoutBackup, "eve")));
            Assert.NotNull(withoutBackup.LastException);
        }
    }
}
