// Stand-in for Google's servers (see GoogleServer.cs): the YouTube Data API endpoints.
using System.Text.Json.Nodes;

namespace Stubs
{
    public partial class GoogleServer
    {
        private void CreateChannel(Account account)
        {
        }

        private Reply RouteYouTube(Account account, Request request)
        {
            return null;
        }
    }
}
