// Stand-in for Google's servers, which can't be reached here: a plain OAuth sign-in (no passwords and
// no consent screen: the link's login_hint names the person), and the Google+ and YouTube Data API
// endpoints that GoogleServicesAPI calls, all at the root of one address. It listens on 127.0.0.1
// only and keeps its state in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Stubs
{
    public partial class GoogleServer : IDisposable
    {
        private const int AccessTokenLifetimeSeconds = 3600;

        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _clients;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _codes = new Dictionary<string, Account>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _accessTokens = new Dictionary<string, Grant>();
        private int _nextId = 1000;

        /// <summary>
        /// Starts listening on http://127.0.0.1:port/ for the clients given as id to secret.
        /// </summary>
        public GoogleServer(int port, IDictionary<string, string> clients)
        {
            _clients = clients;
            BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(BaseUri.AbsoluteUri);
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public Uri BaseUri { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        private class Account
        {
            public string Id;
            public string DisplayName;
            public List<JsonObject> Moments = new List<JsonObject>();
            public List<JsonObject> Broadcasts = new List<JsonObject>();
            public List<JsonObject> Streams = new List<JsonObject>();
        }

        private class Grant
        {
            public Account Account;
            public string ClientId;
            public DateTime Expiry;
        }

        private class Request
        {
            public string Method;
            public string[] Path;
            public NameValueCollection Query;
            public NameValueCollection Headers;
            public byte[] Body;

            public JsonObject Json { get { return (JsonObject)JsonNode.Parse(Body); } }
        }

        private class Reply
        {
            public int Status;
            public string Body;
            public string ContentType = "application/json; charset=UTF-8";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public Reply(int status, string body)
            {
                Status = status;
                Body = body;
            }

            public Reply(int status, JsonNode json)
                : this(status, json.ToJsonString())
            {
            }
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest httpRequest = context.Request;
            var body = new MemoryStream();
            Stream input = httpRequest.InputStream;
            // Google.Apis compresses the bodies that it sends.
            if (string.Equals(httpRequest.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                input = new GZipStream(input, CompressionMode.Decompress);
            input.CopyTo(body);

            var request = new Request
            {
                Method = httpRequest.HttpMethod,
                Path = httpRequest.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(),
                Query = HttpUtility.ParseQueryString(httpRequest.Url.Query),
                Headers = httpRequest.Headers,
                Body = body.ToArray()
            };

            Reply reply;
            try
            {
                lock (_lock)
                    reply = Route(request);
            }
            catch (Exception ex)
            {
                reply = ApiError(400, "badRequest", ex.Message);
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            foreach (KeyValuePair<string, string> header in reply.Headers)
                response.Headers[header.Key] = header.Value;
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private Reply Route(Request request)
        {
            string path = string.Join("/", request.Path);
            if (path == "o/oauth2/auth")
                return Consent(request.Query);
            if (path == "o/oauth2/token")
                return Token(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.Body)));
            if (path == "o/oauth2/revoke")
                return Revoke(request.Query["token"]);

            Account account = Authenticate(request.Headers["Authorization"]);
            if (account == null)
                return ApiError(401, "authError", "Invalid Credentials");

            if (request.Path[0] == "people" && request.Path.Length == 2 && request.Method == "GET")
                return GetPerson(account, request.Path[1]);
            if (request.Path[0] == "people" && request.Path.Length == 4 && request.Path[2] == "moments" && request.Method == "POST")
                return InsertMoment(account, request.Path[1], request.Path[3], request.Json);

            return RouteYouTube(account, request) ?? ApiError(404, "notFound", "Not Found");
        }

        private static Reply ApiError(int code, string reason, string message)
        {
            var error = new JsonObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message };
            return new Reply(code, new JsonObject { ["error"] = new JsonObject { ["errors"] = new JsonArray(error), ["code"] = code, ["message"] = message } });
        }

        private static Reply OAuthError(int status, string error, string description)
        {
            return new Reply(status, new JsonObject { ["error"] = error, ["error_description"] = description });
        }

        private string NewId()
        {
            return (_nextId++).ToString();
        }

        #region Sign-in

        /// <summary>
        /// Signs in the person that login_hint names and shows the code, as the out-of-band page does.
        /// </summary>
        private Reply Consent(NameValueCollection query)
        {
            if (query["client_id"] == null || !_clients.ContainsKey(query["client_id"]))
                return new Reply(401, "Error 401: invalid_client") { ContentType = "text/plain" };

            // Unlike Google, which asks the user to sign in when no login_hint is given, this stub
            // signs in a shared account named person. It also creates an account, with a new
            // numeric id and the hint as display name, for any name it has not seen.
            string login = query["login_hint"] ?? "person";
            if (!_accounts.TryGetValue(login, out Account account))
            {
                account = _accounts[login] = new Account { Id = NewId(), DisplayName = login };
                CreateChannel(account);
            }

            string code = "4/" + Guid.NewGuid().ToString("N");
            _codes[code] = account;
            string page = "<html><head><title>Success code=" + code + "</title></head><body>Please copy this code, switch to your application and paste it there: <input id=\"code\" value=\"" + code + "\"></body></html>";
            return new Reply(200, page) { ContentType = "text/html; charset=UTF-8" };
        }

        private Reply Token(NameValueCollection form)
        {
            string clientId = form["client_id"];
            if (clientId == null || !_clients.TryGetValue(clientId, out string secret) || secret != form["client_secret"])
                return OAuthError(401, "invalid_client", "Unauthorized");

            Grant grant;
            var result = new JsonObject();
            if (form["grant_type"] == "authorization_code")
            {
                // A code is good once.
                if (form["code"] == null || !_codes.Remove(form["code"], out Account account))
                    return OAuthError(400, "invalid_grant", "Malformed auth code.");
                grant = new Grant { Account = account, ClientId = clientId };
                string refreshToken = "1/" + Guid.NewGuid().ToString("N");
                _refreshTokens[refreshToken] = grant;
                result["refresh_token"] = refreshToken;
            }
            else if (form["grant_type"] == "refresh_token")
            {
                if (form["refresh_token"] == null || !_refreshTokens.TryGetValue(form["refresh_token"], out grant) || grant.ClientId != clientId)
                    return OAuthError(400, "invalid_grant", "Token has been expired or revoked.");
            }
            else
            {
                return OAuthError(400, "unsupported_grant_type", "Invalid grant_type: " + form["grant_type"]);
            }

            string accessToken = "ya29." + Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = new Grant { Account = grant.Account, ClientId = grant.ClientId, Expiry = DateTime.UtcNow.AddSeconds(AccessTokenLifetimeSeconds) };
            result["access_token"] = accessToken;
            result["expires_in"] = AccessTokenLifetimeSeconds;
            result["token_type"] = "Bearer";
            return new Reply(200, result);
        }

        /// <summary>
        /// Revokes the grant that the token, an access or a refresh token, belongs to.
        /// </summary>
        private Reply Revoke(string token)
        {
            Grant grant = null;
            if (token == null || !(_refreshTokens.TryGetValue(token, out grant) || _accessTokens.TryGetValue(token, out grant)))
                return OAuthError(400, "invalid_token", "Token expired or revoked");

            foreach (Dictionary<string, Grant> tokens in new[] { _refreshTokens, _accessTokens })
            {
                foreach (string revoked in tokens.Where(pair => pair.Value.Account == grant.Account && pair.Value.ClientId == grant.ClientId).Select(pair => pair.Key).ToList())
                    tokens.Remove(revoked);
            }
            return new Reply(200, new JsonObject());
        }

        private Account Authenticate(string authorization)
        {
            const string prefix = "Bearer ";
            if (authorization == null || !authorization.StartsWith(prefix))
                return null;
            if (!_accessTokens.TryGetValue(authorization.Substring(prefix.Length), out Grant grant) || grant.Expiry < DateTime.UtcNow)
                return null;
            return grant.Account;
        }

        #endregion

        #region Google+

        private Account FindPerson(Account account, string userId)
        {
            return userId == "me" ? account : _accounts.Values.FirstOrDefault(other => other.Id == userId);
        }

        private Reply GetPerson(Account account, string userId)
        {
            Account person = FindPerson(account, userId);
            if (person == null)
                return ApiError(404, "notFound", "Not Found");
            return new Reply(200, new JsonObject { ["kind"] = "plus#person", ["id"] = person.Id, ["displayName"] = person.DisplayName });
        }

        private Reply InsertMoment(Account account, string userId, string collection, JsonObject moment)
        {
            if (FindPerson(account, userId) != account)
                return ApiError(403, "forbidden", "Forbidden");
            if (collection != "vault")
                return ApiError(400, "invalidParameter", "Invalid value for: collection");

            moment["kind"] = "plus#moment";
            moment["id"] = NewId();
            account.Moments.Add(moment);
            return new Reply(200, moment);
        }

        #endregion
    }
}
