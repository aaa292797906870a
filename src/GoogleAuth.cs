/*
 * Wraps a Google OAuth 2.0 credential for an installed application: it builds the consent address,
 * exchanges a pasted authorization code for tokens, refreshes or revokes them, and loads Google+
 * profiles with the resulting credential. All state sits in one UserCredential, which the
 * constructor seeds from stored token values and AuthorizeAsync replaces; the token properties
 * read straight from it, so callers can save them and pass them back to the constructor later.
 * Each operation has an async method plus a blocking twin that waits on it. Async bodies run
 * inside ExecuteWithExceptionHandlingAsync, which records failures in LastException and returns a
 * default instead of throwing, letting only cancellations through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Plus.v1;
using Google.Apis.Plus.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace GoogleServicesAPI {

    public class GoogleAuth {

        #region Private Declarations

        private const string DataStoreUserId = null;

        /// <summary>
        /// The out-of-band redirect: consent ends by showing the code to the user, who passes it to
        /// Authorize; the same value must be used when building the consent address and when
        /// exchanging the code.
        /// </summary>
        private const string RedirectUri = "urn:ietf:wg:oauth:2.0:oob";

        private Person _googleProfile;

        private UserCredential _userCredential;

        /// <summary>
        /// Always starts with "profile" and "email" ahead of the caller's scopes; duplicates are
        /// not removed, and the sequence is lazy, so the caller's collection is read again whenever
        /// the scopes are enumerated.
        /// </summary>
        private readonly IEnumerable<string> _scopes;

        private Exception _lastException;
        /// <summary>
        /// Guards LastException, which can be written from pool threads because the awaits use
        /// ConfigureAwait(false).
        /// </summary>
        private readonly object _lastExceptionLock = new Object();

        /// <summary>
        /// Both secret objects live as long as the instance; the client id and secret properties
        /// write into them, so a flow made later sees the new values.
        /// </summary>
        private readonly ClientSecrets _clientSecretsPrimary = new ClientSecrets();
        private readonly ClientSecrets _clientSecretsSecondary = new ClientSecrets();

        #endregion

        #region Constructors

        /// <summary>
        /// Only the client id, secret and scopes are required; with no stored token values the
        /// credential holds an empty token and Authorized reports false until Authorize succeeds.
        /// </summary>
        public GoogleAuth(
            string clientIdentifier,
            string clientSecret,
            IEnumerable<string> scopes,
            string accessToken = null,
            string refreshToken = null,
            DateTime? accessTokenIssued = null,
            DateTime? accessTokenExpiry = null,
            string backupClientIdentifier = null,
            string backupClientSecret = null,
            Uri backupTokenServerUri = null,
            string apiKey = null) {

            ApiKey = apiKey;

            ClientIdentifier = clientIdentifier;
            ClientSecret = clientSecret;
            BackupClientIdentifier = backupClientIdentifier;
            BackupClientSecret = backupClientSecret;
            BackupTokenServerUri = backupTokenServerUri;

            // A null scopes argument makes Concat throw here, so construction fails.
            _scopes = new[] { "profile", "email" }.Concat(scopes);

            // The credential starts on the primary flow even when backup settings are given; the
            // backup flow is tried only during a code exchange.
            _userCredential = new UserCredential(
                CreatePrimaryAuthorizationCodeFlow(),
                DataStoreUserId,
                BuildTokenResponse(accessToken, refreshToken, accessTokenIssued, accessTokenExpiry)
            );
        }

        #endregion

        #region Public Methods

        public bool Authorized {
            get {
                return RunTaskSynchronously(() => IsAuthorizedAsync());
            }
        }

        /// <summary>
        /// Results: no token gives false; a token that is not expired gives true; an expired token
        /// is refreshed when a refresh token exists, and the refresh outcome is returned; an
        /// expired token with no refresh token gives false. Any failure other than a cancellation
        /// becomes false with LastException set.
        /// </summary>
        public async Task<bool> IsAuthorizedAsync(CancellationToken cancellationToken = default(CancellationToken)) {

            return await ExecuteWithExceptionHandlingAsync(
                async () => {
                    var token = _userCredential.Token;
                    if (token != null) {
                        if (IsExpired(token)) {
                            if (token.RefreshToken != null) {
                                return await _userCredential.RefreshTokenAsync(cancellationToken).ConfigureAwait(false);
                            }
                        } else {
                            return true;
                        }
                    }
                    return false;
                }
            ).ConfigureAwait(false);

        }

        /// <summary>
        /// Expiry is judged against the credential's own flow clock, so the check matches the clock
        /// the flow uses when refreshing.
        /// </summary>
        private bool IsExpired(TokenResponse token) {
            return token.IsExpired(_userCredential.Flow.Clock);
        }

        /// <summary>
        /// Returns null, with LastException set, if the request cannot be built.
        /// </summary>
        public virtual string GetAuthorizationUri() {
            return ExecuteWithExceptionHandling(
                () => _userCredential.Flow.CreateAuthorizationCodeRequest(RedirectUri).Build().ToString()
            );
        }

        public Person GetDefaultGoogleProfile() {
            return RunTaskSynchronously(() => GetDefaultGoogleProfileAsync());
        }

        public async Task<Person> GetDefaultGoogleProfileAsync(CancellationToken cancellationToken = default(CancellationToken)) {

            // The assignment stores the fetched profile in the cache and yields that same value; a
            // failed fetch stores null.
            return GoogleProfile = await GetGoogleProfileAsync("me", cancellationToken).ConfigureAwait(false);

        }

        public Person GetGoogleProfile(string userName) {
            return RunTaskSynchronously(() => GetGoogleProfileAsync(userName));
        }

        public async Task<Person> GetGoogleProfileAsync(string userName, CancellationToken cancellationToken = default(CancellationToken)) {

            return await ExecuteWithExceptionHandlingAsync(
                async () => {
                    // The blocking Authorized check may refresh an expired token before the
                    // request is sent.
                    if (!Authorized) {
                        return null;
                    }

                    // A new service is made for each call, so changes to ApiKey or ServiceBaseUri
                    // apply to the next request.
                    var service = new PlusService(GetInitializer());
                    
                    var request = service.People.Get(userName);
                    return await request.ExecuteAsync(cancellationToken).ConfigureAwait(false);
                }
            ).ConfigureAwait(false);

        }

        public bool Authorize(string authCode) {
            return RunTaskSynchronously(() => AuthorizeAsync(authCode));
        }

        /// <summary>
        /// Returns true only when a token is obtained from the primary server, or from the backup
        /// after the primary fails, and the "me" profile then loads with it; a failing backup
        /// exchange ends with false and LastException set.
        /// </summary>
        public async Task<bool> AuthorizeAsync(string authCode, CancellationToken cancellationToken = default(CancellationToken)) {

            return await ExecuteWithExceptionHandlingAsync(
                async () => {
                    var googleAuthorizationCodeFlow = CreatePrimaryAuthorizationCodeFlow();
                    TokenResponse token;
                    try {
                        token = await googleAuthorizationCodeFlow.ExchangeCodeForTokenAsync(
                            DataStoreUserId,
                            authCode,
                            RedirectUri,
                            cancellationToken
                        ).ConfigureAwait(false);
                    } catch (Exception ex) when (!(ex is OperationCanceledException) && HasSecondaryAuthorizationCodeFlow) {
                        // When the primary token server refuses the exchange, the backup one is
                        // asked with the same code.
                        googleAuthorizationCodeFlow = CreateSecondaryAuthorizationCodeFlow();
                        token = await googleAuthorizationCodeFlow.ExchangeCodeForTokenAsync(DataStoreUserId, authCode, RedirectUri, cancellationToken).ConfigureAwait(false);
                    }

                    if (token == null) {
                        return false;
                    }

                    // The credential is replaced only after a successful exchange, and it keeps
                    // whichever flow produced the token, so later refreshes go to that same
                    // server.
                    _userCredential = new UserCredential(
                        googleAuthorizationCodeFlow,
                        authCode,
                        token
                    );
                    GoogleProfile = null;

                    // The earlier token's profile is dropped, so reading GoogleProfile checks
                    // authorization again and loads the "me" profile. Authorization therefore
                    // reports success only if that profile can be fetched with the new token.
                    return GoogleProfile != null;

                }
            ).ConfigureAwait(false);

        }

        public bool RevokeToken() {
            return RunTaskSynchronously(() => RevokeTokenAsync());
        }

        public async Task<bool> RevokeTokenAsync() {

            return await ExecuteWithExceptionHandlingAsync(
                async () => {
                    try {
                        // Uses no cancellation token, so a revocation cannot be cancelled from
                        // outside.
                        var result = await _userCredential.RevokeTokenAsync(CancellationToken.None).ConfigureAwait(false);
                        // The revoked tokens are dropped too, and with them the cached profile.
                        ClearTokens();
                        return result;
                    } catch (Exception) {
                        // Tokens are cleared even when the revoke call fails; the exception is
                        // then rethrown to the wrapper, which records it and returns false.
                        ClearTokens();
                        throw;
                    }
                }
            ).ConfigureAwait(false);

        }

        /// <summary>
        /// Replaces the token with an empty one rather than null, so the token properties keep
        /// returning nulls instead of failing.
        /// </summary>
        private void ClearTokens() {
            _userCredential.Token = new TokenResponse();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The OAuth server under which the consent ("auth"), token ("token") and revoke ("revoke")
        /// addresses lie. It is read each time a flow is made; the backup flow keeps
        /// BackupTokenServerUri as its token address.
        /// </summary>
        public static Uri OAuthServerUri { get; set; } = new Uri("https://accounts.google.com/o/oauth2/");

        /// <summary>
        /// The address at which the services answer, or null for each service's own address. It is
        /// read each time a service is made.
        /// </summary>
        public static Uri ServiceBaseUri { get; set; }

        /// <summary>
        /// Each read runs the blocking authorization check, which may refresh the token; an
        /// unauthorized state drops the cache, and an authorized state with no cache fetches the
        /// "me" profile.
        /// </summary>
        public Person GoogleProfile {
            get {
                if (!Authorized) {
                    _googleProfile = null;
                }
                else if (_googleProfile == null) {
                    GetDefaultGoogleProfile();
                }
                return _googleProfile;
            }
            private set {
                _googleProfile = value;
            }
        }

        public Exception LastException {
            get {
                lock (_lastExceptionLock) {
                    return _lastException;
                }
            }
            protected set {
                lock (_lastExceptionLock) {
                    _lastException = value;
                }
            }
        }

        public string AccessToken {
            get {
                return _userCredential.Token.AccessToken;
            }
        }

        /// <summary>
        /// Derived from the issue time plus the lifetime in seconds, for example issued 12:00:00
        /// with 3600 seconds gives 13:00:00; null when the token has no lifetime.
        /// </summary>
        public DateTime? AccessTokenExpiry {
            get {
                var expiresInSeconds = _userCredential.Token.ExpiresInSeconds;
                return expiresInSeconds == null
                    ? (DateTime?)null
                    : AccessTokenIssued + TimeSpan.FromSeconds(expiresInSeconds.Value);
            }
        }

        public DateTime? AccessTokenIssued {
            get {
                return _userCredential.Token.Issued;
            }
        }

        public string RefreshToken {
            get {
                return _userCredential.Token.RefreshToken;
            }
        }

        public string ApiKey { get; set; }
        
        public string ClientIdentifier {
            get {
                return _clientSecretsPrimary.ClientId;
            }
            set {
                _clientSecretsPrimary.ClientId = value;
            }
        }

        public string ClientSecret {
            get {
                return _clientSecretsPrimary.ClientSecret;
            }
            set {
                _clientSecretsPrimary.ClientSecret = value;
            }
        }

        public string BackupClientIdentifier {
            get {
                return _clientSecretsSecondary.ClientId;
            }
            set {
                _clientSecretsSecondary.ClientId = value;
            }
        }

        public string BackupClientSecret {
            get {
                return _clientSecretsSecondary.ClientSecret;
            }
            set {
                _clientSecretsSecondary.ClientSecret = value;
            }
        }

        public Uri BackupTokenServerUri { get; private set; }

        #endregion

        #region Private Methods

        #region Building

        private static TokenResponse BuildTokenResponse(
            string accessToken,
            string refreshToken,
            DateTime? accessTokenIssued,
            DateTime? accessTokenExpiry) {

            long? accessTokenExpirySeconds = null;
            // A lifetime is kept only when both times are given and expiry is not before issue;
            // otherwise ExpiresInSeconds stays null.
            if (accessTokenExpiry.HasValue && accessTokenIssued.HasValue) {
                // Partial seconds are dropped: issued 10:00:00 and expiring 10:59:59.7 gives 3599
                // seconds.
                var expirySeconds = Math.Floor((accessTokenExpiry.Value - accessTokenIssued.Value).TotalSeconds);
                if (expirySeconds >= 0) {
                    accessTokenExpirySeconds = (long)expirySeconds;
                }
            }

            return BuildTokenResponse(accessToken, refreshToken, accessTokenIssued, accessTokenExpirySeconds);
        }

        private static TokenResponse BuildTokenResponse(
            string accessToken,
            string refreshToken,
            DateTime? accessTokenIssued,
            long? accessTokenExpirySeconds) {

            var result = new TokenResponse {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                ExpiresInSeconds = accessTokenExpirySeconds
            };

            // Issued is set only when given, so otherwise the TokenResponse keeps its own default
            // issue time.
            if (accessTokenIssued.HasValue) {
                result.Issued = accessTokenIssued.Value;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// The backup is usable only when its token address, client id and client secret are all
        /// present; blank strings count as missing.
        /// </summary>
        private bool HasSecondaryAuthorizationCodeFlow {
            get {
                return
                    BackupTokenServerUri != null &&
                    !String.IsNullOrWhiteSpace(_clientSecretsSecondary.ClientId) &&
                    !String.IsNullOrWhiteSpace(_clientSecretsSecondary.ClientSecret);
            }
        }

        private static bool Equals(ClientSecrets left, ClientSecrets right) {
            return
                ReferenceEquals(left, right) ||
                (
                    !ReferenceEquals(left, null) &&
                    !ReferenceEquals(right, null) &&
                    String.Equals(left.ClientId, right.ClientId) &&
                    String.Equals(left.ClientSecret, right.ClientSecret)
                );
        }

        /// <summary>
        /// Addresses are resolved against OAuthServerUri, so with its trailing slash "auth" becomes
        /// ".../o/oauth2/auth"; a base without the slash would lose its last segment instead.
        /// </summary>
        private IAuthorizationCodeFlow CreatePrimaryAuthorizationCodeFlow() {
            return new GoogleAuthorizationCodeFlow(
                new FlowInitializer(
                    new Uri(OAuthServerUri, "auth").AbsoluteUri,
                    new Uri(OAuthServerUri, "token").AbsoluteUri
                ) {
                    ClientSecrets = _clientSecretsPrimary,
                    Scopes = _scopes
                }
            );
        }
        
        /// <summary>
        /// Consent still goes through the primary authorization address; only the token address and
        /// client secrets come from the backup settings.
        /// </summary>
        private IAuthorizationCodeFlow CreateSecondaryAuthorizationCodeFlow() {
            return new GoogleAuthorizationCodeFlow(
                new FlowInitializer(
                    new Uri(OAuthServerUri, "auth").AbsoluteUri,
                    BackupTokenServerUri.AbsoluteUri
                ) {
                    ClientSecrets = _clientSecretsSecondary,
                    Scopes = _scopes
                }
            );
        }


        /// <summary>
        /// Exposes the initializer constructor that takes both server addresses; the revoke address
        /// under OAuthServerUri completes it.
        /// </summary>
        private class FlowInitializer : GoogleAuthorizationCodeFlow.Initializer {
            public FlowInitializer(string authorizationServerUrl, string tokenServerUrl)
                : base(authorizationServerUrl, tokenServerUrl, new Uri(OAuthServerUri, "revoke").AbsoluteUri) {
            }
        }

        #region Helpers

        /// <summary>
        /// The credential is the HTTP initializer, so each service request carries the current
        /// access token.
        /// </summary>
        protected virtual BaseClientService.Initializer GetInitializer() {
            return new BaseClientService.Initializer {
                ApiKey = ApiKey,
                BaseUri = ServiceBaseUri == null ? null : ServiceBaseUri.AbsoluteUri,
                HttpClientInitializer = _userCredential
            };
        }

        /// <summary>
        /// Unwraps the AggregateException from Wait so blocking callers see the inner exception
        /// type, as awaiting callers would.
        /// </summary>
        protected static void RunTaskSynchronously(Func<Task> task) {
            try {
                task.Invoke().Wait();
            }
            catch (AggregateException ex) {
                throw ex.InnerException;
            }
        }

        protected static T RunTaskSynchronously<T>(Func<Task<T>> task) {
            try {
                return task.Invoke().Result;
            }
            catch (AggregateException ex) {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Swallows every exception except OperationCanceledException, keeping the most recent one
        /// in LastException.
        /// </summary>
        protected void ExecuteWithExceptionHandling(Action func) {
            try {
                func();
            }
            catch (Exception ex) {
                LastException = ex;
                if (ex is OperationCanceledException) {
                    throw;
                }
            }
        }

        /// <summary>
        /// On failure returns default(T), so callers cannot tell a failure from a genuine null or
        /// false result without checking LastException.
        /// </summary>
        protected T ExecuteWithExceptionHandling<T>(Func<T> func) {
            try {
                return func();
            }
            catch (Exception ex) {
                LastException = ex;
                if (ex is OperationCanceledException) {
                    throw;
                }
                return default(T);
            }
        }

        protected async Task ExecuteWithExceptionHandlingAsync(Func<Task> func) {
            try {
                await func().ConfigureAwait(false);
            }
            catch (Exception ex) {
                LastException = ex;
                if (ex is OperationCanceledException) {
                    throw;
                }
            }
        }

        /// <summary>
        /// The generic async form behind every public async operation: default(T) on failure,
        /// cancellations rethrown after being recorded.
        /// </summary>
        protected async Task<T> ExecuteWithExceptionHandlingAsync<T>(Func<Task<T>> func) {
            try {
                return await func().ConfigureAwait(false);
            }
            catch (Exception ex) {
                LastException = ex;
                if (ex is OperationCanceledException) {
                    throw;
                }
                return default(T);
            }
        }

        /// <summary>
        /// Lazy: each page is fetched only when enumeration reaches it. The request must expose
        /// PageToken and each response NextPageToken and Items; a failed page is recorded in
        /// LastException and ends the sequence quietly.
        /// </summary>
        protected IEnumerable<T> GetAllItemsEnumerableFromPagedListRequest<T>(dynamic request) where T : class {
            do {
                var response = ExecuteWithExceptionHandling(() => request.Execute());
                if (response != null) {
                    // The request object is reused and advanced to the next page; a blank next
                    // token ends the loop.
                    request.PageToken = response.NextPageToken;
                    foreach (var item in response.Items) {
                        yield return (T)item;
                    }
                }
                else {
                    // Resetting the token leaves the request ready to start again from the first
                    // page.
                    request.PageToken = null;
                    yield break;
                }
            } while (!String.IsNullOrWhiteSpace(request.PageToken));
        }

        /// <summary>
        /// Unlike the paged enumerator, exceptions are not caught here, so they reach the awaiting
        /// caller, and LastException is left unchanged.
        /// </summary>
        protected static async Task<IEnumerable<T>> GetAllItemsEnumerableFromListRequestAsync<T>(
            IClientServiceRequest<object> request) where T : class {

            // The page token is set through dynamic because the request type is known only as a
            // general client request.
            dynamic pagedRequest = request;
            dynamic response = null;
            var items = Enumerable.Empty<T>();

            do {
                response = await request.ExecuteAsync().ConfigureAwait(false);
                if (response != null) {
                    pagedRequest.PageToken = response.NextPageToken;
                    // Pages are chained lazily, and every item is cast to T when the result is
                    // enumerated rather than here.
                    items = Enumerable.Concat(items, response.Items);
                }
                else {
                    pagedRequest.PageToken = null;
                }
            } while (!String.IsNullOrWhiteSpace(pagedRequest.PageToken));

            return items;
        }

        #endregion

        #endregion

    }

}
