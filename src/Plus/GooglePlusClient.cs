using System;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Plus.v1;
using Google.Apis.Services;
using Google.Apis.Plus.v1.Data;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Google.Apis.Requests;

namespace GoogleServicesAPI.Plus
{
    /// <summary>
    /// A client for connecting to the Google+ API.
    /// </summary>
    public class GooglePlusClient : GoogleAuth
    {
        /// <summary>
        /// Initializes a new Google+ client
        /// </summary>
        /// <param name="clientIdentifier">The application's client identifier</param>
        /// <param name="clientSecret">The application's client secret</param>
        /// <param name="accessToken">An access token, if you've already obtained one.</param>
        /// <param name="refreshToken">A refresh token, if you've already obtained one.</param>
        /// <param name="accessTokenIssued">When the access token was issued.</param>
        /// <param name="accessTokenExpiry">When the access token expires.</param>
        /// <param name="backupClientIdentifier">A backup client identifier, for the OAuth backup server.</param>
        /// <param name="backupClientSecret">A backup client secret, for the OAuth backup server.</param>
        /// <param name="backupTokenServerUri">The backup OAuth server's URI.</param>
        /// <param name="apiKey">Your project's API key, for the YouTube Data API (v3). (optional)</param>
        public GooglePlusClient(string clientIdentifier, string clientSecret, string accessToken = null, string refreshToken = null, DateTime? accessTokenIssued = null, DateTime? accessTokenExpiry = null, string backupClientIdentifier = null, string backupClientSecret = null, Uri backupTokenServerUri = null, string apiKey = null)
            : base(clientIdentifier, clientSecret, new[] { PlusService.Scope.PlusLogin }, accessToken, refreshToken, accessTokenIssued, accessTokenExpiry, backupClientIdentifier, backupClientSecret, backupTokenServerUri, apiKey)
        { }

        /// <summary>
        /// Gets the URI needed to obtain authorization from the user and get an authorization code.
        /// </summary>
        /// <returns>The URI used for authentication.</returns>
        public override string GetAuthorizationUri()
        {
            string baseUrl = base.GetAuthorizationUri();
            // Null or empty both count as "no URI", so callers only need to check for null.
            if (string.IsNullOrEmpty(baseUrl))
            {
                return null;
            }
            // The added parameter lets the consent screen grant permission to write AddActivity
            // moments, which AddMomentAsync posts. It is joined with "&", so the base URI must
            // already carry a query string. When the base returns null or empty, null is passed on
            // rather than a bare parameter fragment.
            return baseUrl + "&request_visible_actions=http://schemas.google.com/AddActivity";
        }

        /// <summary>
        /// Retrieves information about the authorized user.
        /// </summary>
        /// <returns>Information about the authorized user, including username and user ID.</returns>
        public Person GetDefaultProfile()
        {
            return GetDefaultGoogleProfile();
        }

        /// <summary>
        /// asynchronously retrieves information about the authorized user.
        /// </summary>
        /// <returns>Information about the authorized user, including username and user ID.</returns>
        public async Task<Person> GetDefaultProfileAsync()
        {
            return await GetDefaultGoogleProfileAsync();
        }

        /// <summary>
        /// Retrieves information about the specified user.
        /// </summary>
        /// <param name="userName">The username of the user to retrieve.</param>
        /// <returns>Information about the specified user, including username and user ID.</returns>
        public Person GetUserProfile(string userName)
        {
            return GetGoogleProfile(userName);
        }

        /// <summary>
        /// asynchronously retrieves information about the specified user.
        /// </summary>
        /// <param name="userName">The username of the user to retrieve.</param>
        /// <returns>Information about the specified user, including username and user ID.</returns>
        public async Task<Person> GetUserProfileAsync(string userName)
        {
            return await GetGoogleProfileAsync(userName);
        }

        /// <summary>
        /// Adds a moment
        /// </summary>
        /// <param name="id">The moment's ID</param>
        /// <param name="name">The moment's name</param>
        /// <param name="description">The moment's description/excerpt</param>
        /// <param name="imageUri">The moment's associated image</param>
        /// <param name="type">The type of moment to add (in the form "http://schemas.google.com/{type}".
        ///  Common types include "AddActivity" and "CommentActivity".</param>
        public bool AddMoment(string id, string name, string description, string imageUri, string type)
        {
            // i know this looks weird but the AggregateExceptions are horrible to deal with, so...
            return RunTaskSynchronously<bool>(() =>
                AddMomentAsync(id, name, description, imageUri, type));
        }

        /// <summary>
        /// Asynchronously adds a moment
        /// </summary>
        /// <param name="id">The moment's ID</param>
        /// <param name="name">The moment's name</param>
        /// <param name="description">The moment's description/excerpt</param>
        /// <param name="imageUri">The moment's associated image</param>
        /// <param name="type">The type of moment to add (in the form "http://schemas.google.com/{type}".
        ///  Common types include "AddActivity" and "CommentActivity".</param>
        public async Task<bool> AddMomentAsync(string id, string name, string description, string imageUri, string type)
        {
            // Both awaits use ConfigureAwait(false), so continuations don't need the caller's
            // synchronization context. This matters because AddMoment blocks on this task, and
            // that can happen on a UI thread.
            return await ExecuteWithExceptionHandlingAsync<bool>(async () =>
            {
                // Without authorization, no request is made and the result is simply false rather
                // than an exception.
                if (!Authorized)
                {
                    return false;
                }

                // A new service is built on every call from the current initializer, so it picks
                // up whatever credentials are in place at that moment.
                PlusService plus = new PlusService(GetInitializer());

                ItemScope target = new ItemScope()
                {
                     Id = id,
                     Name = name,
                     Description = description,
                };
                // A null, empty or whitespace image is left unset, so no blank value is sent.
                if (!string.IsNullOrWhiteSpace(imageUri)) {
                    target.Image = imageUri;
                }
                // A blank type leaves the target's Type unset. It does not change the moment's own
                // Type below.
                if (!string.IsNullOrWhiteSpace(type)) {
                    target.Type = type;
                }

                Moment moment = new Moment()
                {
                    Target = target,
                    Type = "http://schemas.google.com/AddActivity"
                };
                // The moment's own Type is always AddActivity. The caller's type is set only on
                // the target. The insert goes to the Vault collection of the signed-in user
                // ("me"). True means the service returned a moment; a null response gives false.
                return (await plus.Moments.Insert(moment, "me", MomentsResource.InsertRequest.CollectionEnum.Vault).ExecuteAsync().ConfigureAwait(false)) != null;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Information about the default Google+ profile of authenticated user.
        /// </summary>
        public Person UserProfile
        {
            get
            {
                return GoogleProfile;
            }
        }
    }
}
