// Stand-in for Google's servers (see GoogleServer.cs): the YouTube Data API endpoints, per signed-in
// account, with ids that the stand-in makes. Responses carry every part, whatever part asks for.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs
{
    public partial class GoogleServer
    {
        /// <summary>
        /// The fields that the service sets and that an insert or update leaves alone.
        /// </summary>
        private static readonly HashSet<string> ReadOnlyFields = new HashSet<string> { "snippet.isDefaultBroadcast", "status.lifeCycleStatus", "contentDetails.boundStreamId", "cdn.ingestionInfo" };

        /// <summary>
        /// The moves that liveBroadcasts.transition allows, from a lifeCycleStatus to a broadcastStatus.
        /// </summary>
        private static readonly HashSet<string> Transitions = new HashSet<string> { "ready>testing", "ready>live", "testing>live", "testing>complete", "live>complete" };

        private static readonly Dictionary<string, string> Categories = new Dictionary<string, string>
        {
            ["1"] = "Film & Animation", ["2"] = "Autos & Vehicles", ["10"] = "Music", ["15"] = "Pets & Animals", ["17"] = "Sports",
            ["19"] = "Travel & Events", ["20"] = "Gaming", ["22"] = "People & Blogs", ["23"] = "Comedy", ["24"] = "Entertainment",
            ["25"] = "News & Politics", ["26"] = "Howto & Style", ["27"] = "Education", ["28"] = "Science & Technology", ["29"] = "Nonprofits & Activism"
        };

        private readonly Dictionary<string, (Account Owner, JsonObject Video)> _videos = new Dictionary<string, (Account, JsonObject)>();
        private readonly Dictionary<string, (Account Owner, JsonObject Video, MemoryStream Data)> _uploads = new Dictionary<string, (Account, JsonObject, MemoryStream)>();

        /// <summary>
        /// Gives a new account its default broadcast.
        /// </summary>
        private void CreateChannel(Account account)
        {
            var broadcast = new JsonObject { ["snippet"] = new JsonObject { ["title"] = account.DisplayName + " live", ["isDefaultBroadcast"] = true } };
            InsertBroadcast(account, broadcast);
        }

        private Reply RouteYouTube(Account account, Request request)
        {
            NameValueCollection query = request.Query;
            switch (request.Method + " " + string.Join("/", request.Path))
            {
                case "GET liveBroadcasts":
                    return ListBroadcasts(account, query);
                case "POST liveBroadcasts":
                    return InsertBroadcast(account, request.Json);
                case "PUT liveBroadcasts":
                    return Update(account.Broadcasts, request.Json, "liveBroadcastNotFound", "snippet", "status", "contentDetails");
                case "POST liveBroadcasts/bind":
                    return Bind(account, query["id"], query["streamId"]);
                case "POST liveBroadcasts/transition":
                    return Transition(account, query["id"], query["broadcastStatus"]);
                case "DELETE liveBroadcasts":
                    return DeleteBroadcast(account, query["id"]);
                case "GET liveStreams":
                    return Page("youtube#liveStreamListResponse", WithIds(account.Streams, query["id"]), query);
                case "POST liveStreams":
                    return InsertStream(account, request.Json);
                case "PUT liveStreams":
                    return Update(account.Streams, request.Json, "liveStreamNotFound", "snippet", "cdn");
                case "GET videos":
                    // Any account's video is returned by id, whatever its privacy status; YouTube
                    // shows a private video only to its owner.
                    var videos = (query["id"] ?? "").Split(',').Where(_videos.ContainsKey).Select(id => _videos[id].Video);
                    return Page("youtube#videoListResponse", videos, query);
                case "PUT videos":
                    return UpdateVideo(account, request.Json);
                case "GET videoCategories":
                    return ListCategories(query["regionCode"]);
                case "POST upload/youtube/v3/videos":
                    return StartUpload(account, request.Json);
                case "PUT upload/youtube/v3/videos":
                    return ContinueUpload(account, query["upload_id"], request.Headers["Content-Range"], request.Body);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives one page of the items: pageToken is the index of the first, and maxResults, 5 unless
        /// given, their number.
        /// </summary>
        private static Reply Page(string kind, IEnumerable<JsonObject> items, NameValueCollection query)
        {
            // Here pageToken is the plain index of the first item, so a token of 3 skips three
            // items; YouTube's own page tokens are opaque strings.
            int start = int.Parse(query["pageToken"] ?? "0");
            int count = int.Parse(query["maxResults"] ?? "5");
            List<JsonObject> all = items.ToList();
            var page = new JsonObject { ["kind"] = kind, ["items"] = new JsonArray(all.Skip(start).Take(count).Select(item => item.DeepClone()).ToArray()) };
            if (start + count < all.Count)
                page["nextPageToken"] = (start + count).ToString();
            return new Reply(200, page);
        }

        private static IEnumerable<JsonObject> WithIds(IEnumerable<JsonObject> items, string ids)
        {
            return ids == null ? items : items.Where(item => ids.Split(',').Contains((string)item["id"]));
        }

        private static JsonObject Find(IEnumerable<JsonObject> items, string id)
        {
            return items.FirstOrDefault(item => (string)item["id"] == id);
        }

        /// <summary>
        /// Puts each field of the given parts of source on target, but for the read-only ones.
        /// </summary>
        private static void Merge(JsonObject target, JsonObject source, params string[] parts)
        {
            foreach (string part in parts)
            {
                if (!(source[part] is JsonObject from))
                    continue;
                if (!(target[part] is JsonObject to))
                    target[part] = to = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> field in from.ToList())
                {
                    if (!ReadOnlyFields.Contains(part + "." + field.Key))
                        to[field.Key] = field.Value?.DeepClone();
                }
            }
        }

        /// <summary>
        /// An update merges only the fields that the body sends and keeps the rest; YouTube instead
        /// clears any property of a sent part that the body leaves out.
        /// </summary>
        private Reply Update(List<JsonObject> items, JsonObject body, string notFound, params string[] parts)
        {
            JsonObject item = Find(items, (string)body["id"]);
            if (item == null)
                return ApiError(404, notFound, "Not found: " + body["id"]);
            Merge(item, body, parts);
            return new Reply(200, item.DeepClone());
        }

        #region Live broadcasts

        private Reply ListBroadcasts(Account account, NameValueCollection query)
        {
            IEnumerable<JsonObject> broadcasts = WithIds(account.Broadcasts, query["id"]);
            if (query["default"] == "true")
                broadcasts = broadcasts.Where(broadcast => (bool?)broadcast["snippet"]["isDefaultBroadcast"] == true);
            string[] lifeCycles;
            switch (query["broadcastStatus"])
            {
                case "active":
                    lifeCycles = new[] { "testing", "live" };
                    break;
                case "completed":
                    lifeCycles = new[] { "complete" };
                    break;
                case "upcoming":
                    lifeCycles = new[] { "created", "ready" };
                    break;
                default:
                    lifeCycles = null;
                    break;
            }
            if (lifeCycles != null)
                broadcasts = broadcasts.Where(broadcast => lifeCycles.Contains((string)broadcast["status"]["lifeCycleStatus"]));
            return Page("youtube#liveBroadcastListResponse", broadcasts, query);
        }

        /// <summary>
        /// Makes the broadcast and its video, with the same id.
        /// </summary>
        private Reply InsertBroadcast(Account account, JsonObject body)
        {
            // No title, scheduledStartTime or privacyStatus is required here, and a missing
            // privacyStatus becomes private; YouTube rejects a broadcast insert that lacks them.
            string id = NewId();
            var broadcast = new JsonObject { ["kind"] = "youtube#liveBroadcast", ["id"] = id, ["snippet"] = new JsonObject { ["isDefaultBroadcast"] = body["snippet"]?["isDefaultBroadcast"]?.DeepClone() ?? false } };
            broadcast["status"] = new JsonObject { ["lifeCycleStatus"] = "created", ["privacyStatus"] = "private" };
            Merge(broadcast, body, "snippet", "status", "contentDetails");
            account.Broadcasts.Add(broadcast);

            var video = new JsonObject { ["kind"] = "youtube#video", ["id"] = id, ["snippet"] = new JsonObject { ["title"] = broadcast["snippet"]["title"]?.DeepClone() } };
            video["status"] = new JsonObject { ["privacyStatus"] = broadcast["status"]["privacyStatus"].DeepClone() };
            _videos[id] = (account, video);
            return new Reply(200, broadcast.DeepClone());
        }

        /// <summary>
        /// Binds the stream to the broadcast, which is then ready; without a stream, unbinds it.
        /// </summary>
        private Reply Bind(Account account, string id, string streamId)
        {
            JsonObject broadcast = Find(account.Broadcasts, id);
            if (broadcast == null)
                return ApiError(404, "liveBroadcastNotFound", "Broadcast not found");
            if (streamId != null && Find(account.Streams, streamId) == null)
                return ApiError(404, "liveStreamNotFound", "Stream not found");

            JsonObject contentDetails = (JsonObject)(broadcast["contentDetails"] ??= new JsonObject());
            contentDetails["boundStreamId"] = streamId;
            JsonObject status = (JsonObject)broadcast["status"];
            if ((string)status["lifeCycleStatus"] == (streamId == null ? "ready" : "created"))
                status["lifeCycleStatus"] = streamId == null ? "created" : "ready";
            return new Reply(200, broadcast.DeepClone());
        }

        private Reply Transition(Account account, string id, string broadcastStatus)
        {
            JsonObject broadcast = Find(account.Broadcasts, id);
            if (broadcast == null)
                return ApiError(404, "liveBroadcastNotFound", "Broadcast not found");
            // Only a bound stream is checked here; YouTube also needs that stream to be receiving
            // data before it allows testing or live.
            if (broadcast["contentDetails"]?["boundStreamId"] == null)
                return ApiError(403, "errorStreamInactive", "The broadcast has no bound stream");
            JsonObject status = (JsonObject)broadcast["status"];
            if (!Transitions.Contains(status["lifeCycleStatus"] + ">" + broadcastStatus))
                return ApiError(403, "invalidTransition", "Invalid transition from " + status["lifeCycleStatus"] + " to " + broadcastStatus);

            status["lifeCycleStatus"] = broadcastStatus;
            // The stand-in has no viewers.
            _videos[id].Video["liveStreamingDetails"] = broadcastStatus == "live" ? new JsonObject { ["concurrentViewers"] = "0" } : new JsonObject();
            return new Reply(200, broadcast.DeepClone());
        }

        private Reply DeleteBroadcast(Account account, string id)
        {
            JsonObject broadcast = Find(account.Broadcasts, id);
            if (broadcast == null)
                return ApiError(404, "liveBroadcastNotFound", "Broadcast not found");
            account.Broadcasts.Remove(broadcast);
            _videos.Remove(id);
            return new Reply(204, "");
        }

        #endregion

        #region Live streams and videos

        private Reply InsertStream(Account account, JsonObject body)
        {
            var stream = new JsonObject { ["kind"] = "youtube#liveStream", ["id"] = NewId() };
            Merge(stream, body, "snippet", "cdn");
            // Every stream gets the same fixed local ingestion address and a random 16-character
            // stream name, instead of an address on YouTube's ingestion servers.
            var ingestionInfo = new JsonObject { ["ingestionAddress"] = "rtmp://127.0.0.1/live2", ["streamName"] = Guid.NewGuid().ToString("N").Substring(0, 16) };
            stream["cdn"] = stream["cdn"] ?? new JsonObject();
            stream["cdn"]["ingestionInfo"] = ingestionInfo;
            account.Streams.Add(stream);
            return new Reply(200, stream.DeepClone());
        }

        private Reply UpdateVideo(Account account, JsonObject body)
        {
            string id = (string)body["id"];
            if (id == null || !_videos.ContainsKey(id))
                return ApiError(404, "videoNotFound", "Video not found");
            if (_videos[id].Owner != account)
                return ApiError(403, "forbidden", "The video is not yours");
            Merge(_videos[id].Video, body, "snippet", "status", "recordingDetails");
            return new Reply(200, _videos[id].Video.DeepClone());
        }

        private static Reply ListCategories(string regionCode)
        {
            // Any regionCode gives the same fixed list of categories here, whereas YouTube's list
            // depends on the region.
            if (regionCode == null)
                return ApiError(400, "missingRequiredParameter", "No filter selected");
            JsonObject[] items = Categories.Select(category => new JsonObject { ["kind"] = "youtube#videoCategory", ["id"] = category.Key, ["snippet"] = new JsonObject { ["title"] = category.Value, ["assignable"] = true } }).ToArray();
            return new Reply(200, new JsonObject { ["kind"] = "youtube#videoCategoryListResponse", ["items"] = new JsonArray(items) });
        }

        /// <summary>
        /// Opens a resumable upload session for the video's metadata; its address is the Location.
        /// </summary>
        private Reply StartUpload(Account account, JsonObject metadata)
        {
            string uploadId = Guid.NewGuid().ToString("N");
            _uploads[uploadId] = (account, metadata, new MemoryStream());
            var reply = new Reply(200, "");
            reply.Headers["Location"] = new Uri(BaseUri, "upload/youtube/v3/videos?uploadType=resumable&upload_id=" + uploadId).AbsoluteUri;
            return reply;
        }

        /// <summary>
        /// Takes the next chunk ("bytes FIRST-LAST/TOTAL", TOTAL "*" while unknown); 308 with the bytes
        /// received so far until the last, then the new video.
        /// </summary>
        private Reply ContinueUpload(Account account, string uploadId, string contentRange, byte[] chunk)
        {
            if (uploadId == null || !_uploads.TryGetValue(uploadId, out var upload) || upload.Owner != account)
                return ApiError(404, "notFound", "Upload session not found");
            Match range = Regex.Match(contentRange ?? "", @"^bytes (?:(\d+)-\d+|\*)/(\d+|\*)$");
            if (!range.Success)
                return ApiError(400, "badContent", "Bad Content-Range: " + contentRange);
            if (range.Groups[1].Success && long.Parse(range.Groups[1].Value) == upload.Data.Length)
                upload.Data.Write(chunk, 0, chunk.Length);

            if (range.Groups[2].Value == "*" || long.Parse(range.Groups[2].Value) > upload.Data.Length)
            {
                var reply = new Reply(308, "");
                if (upload.Data.Length > 0)
                    reply.Headers["Range"] = "bytes=0-" + (upload.Data.Length - 1);
                return reply;
            }

            _uploads.Remove(uploadId);
            string id = NewId();
            var video = new JsonObject { ["kind"] = "youtube#video", ["id"] = id, ["status"] = new JsonObject { ["privacyStatus"] = "public", ["uploadStatus"] = "uploaded" } };
            Merge(video, upload.Video, "snippet", "status", "recordingDetails");
            _videos[id] = (account, video);
            return new Reply(200, video.DeepClone());
        }

        #endregion
    }
}
