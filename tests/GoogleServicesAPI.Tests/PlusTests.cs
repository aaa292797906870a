/*
 * Checks the Google+ side of the client against the in-memory server: it reads the signed-in
 * person's profile and another person's profile by id, stores a moment, and confirms that a client
 * that is not authorized answers with null or false and records no error. The server uses each
 * login name as the display name.
 */
using GoogleServicesAPI.Plus;
using Xunit;
using static GoogleServicesAPI.Tests.ServerFixture;

namespace GoogleServicesAPI.Tests
{
    [Collection("server")]
    public class PlusTests
    {
        private readonly ServerFixture _fixture;

        public PlusTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ProfilesOfTheSignedInAndOfAnotherPerson()
        {
            // gus signs in first only so that the server holds a second account whose id the hal
            // client can look up.
            var other = SignIn(new GooglePlusClient(ClientId, ClientSecret), "gus");
            var client = SignIn(new GooglePlusClient(ClientId, ClientSecret), "hal");

            Assert.Equal("hal", client.GetDefaultProfile().DisplayName);
            Assert.Equal("hal", client.GoogleProfile.DisplayName);
            Assert.Equal("gus", client.GetUserProfile(other.UserProfile.Id).DisplayName);

            // An unknown id makes the server answer 404, and the client is expected to return null
            // and keep the exception.
            Assert.Null(client.GetUserProfile("no-such-person"));
            Assert.NotNull(client.LastException);
        }

        [Fact]
        public void AddMomentStoresTheMoment()
        {
            var client = SignIn(new GooglePlusClient(ClientId, ClientSecret), "ida");

            Assert.True(client.AddMoment("target-1", "A moment", "Its description", "http://127.0.0.1/image.png", "http://schemas.google.com/AddActivity"));
        }

        [Fact]
        public void NothingIsAskedWhenNotAuthorized()
        {
            var client = new GooglePlusClient(ClientId, ClientSecret);

            Assert.Null(client.GetDefaultProfile());
            Assert.Null(client.UserProfile);
            Assert.Null(client.GetUserProfile("me"));
            Assert.False(client.AddMoment("target-1", "A moment", "Its description", null, null));
            Assert.Null(client.LastException);
        }
    }
}
