using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Stubs;
using Xunit;

namespace GoogleServicesAPI.Tests
{
    /// <summary>
    /// Starts the stand-in for Google's servers on a free port and points the library's settings at it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string ClientId = "client-id";
        public const string ClientSecret = "client-secret";
        public const string BackupClientId = "backup-id";
        public const string BackupClientSecret = "backup-secret";

        private static readonly HttpClient Http = new HttpClient();

        public ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Server = new GoogleServer(port, new Dictionary<string, string> { [ClientId] = ClientSecret, [BackupClientId] = BackupClientSecret });
            GoogleAuth.OAuthServerUri = new Uri(Server.BaseUri, "o/oauth2/");
            GoogleAuth.ServiceBaseUri = Server.BaseUri;
        }

        public GoogleServer Server { get; }

        /// <summary>
        /// Opens the client's link as the given person would and gives back the code that the page shows.
        /// </summary>
        public static string GetCode(GoogleAuth client, string login)
        {
            string page = Http.GetStringAsync(client.GetAuthorizationUri() + "&login_hint=" + login).Result;
            return Regex.Match(page, "code=([^<]+)<").Groups[1].Value;
        }

        public static T SignIn<T>(T client, string login) where T : GoogleAuth
        {
            Assert.True(client.Authorize(GetCode(client, login)));
            return client;
        }

        /// <summary>
        /// Makes the call on a thread whose synchronization context never runs what is posted to it, as a
        /// busy UI thread doesn't, and fails if the call hangs.
        /// </summary>
        public static T OnBlockedContext<T>(Func<T> call)
        {
            T result = default(T);
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                result = call();
            }) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the call hangs");
            return result;
        }

        private class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
