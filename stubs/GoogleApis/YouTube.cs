// Stand-in for Google's Google.Apis.YouTube.v3 package, which NuGet here does not serve: only the
// types and members that GoogleServicesAPI calls, built on Google.Apis as Google's client packages are.
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Services;
using Google.Apis.Stubs;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json;

namespace Google.Apis.YouTube.v3
{
    /// <summary>
    /// Only the live broadcast, live stream, video and video category resources exist here; the
    /// library's YouTubeService exposes many more, such as channels and playlists.
    /// </summary>
    public class YouTubeService : BaseClientService
    {
        public YouTubeService(Initializer initializer)
            : base(initializer)
        {
            LiveBroadcasts = new LiveBroadcastsResource(this);
            LiveStreams = new LiveStreamsResource(this);
            Videos = new VideosResource(this);
            VideoCategories = new VideoCategoriesResource(this);
        }

        public override IList<string> Features { get { return new string[0]; } }

        public override string Name { get { return "youtube"; } }

        public override string BaseUri { get { return BaseUriOverride ?? "https://www.googleapis.com/youtube/v3/"; } }

        public override string BasePath { get { return "youtube/v3/"; } }

        public LiveBroadcastsResource LiveBroadcasts { get; private set; }

        public LiveStreamsResource LiveStreams { get; private set; }

        public VideosResource Videos { get; private set; }

        public VideoCategoriesResource VideoCategories { get; private set; }

        /// <summary>
        /// The library's Scope also lists narrower scopes, such as upload-only and read-only ones;
        /// only the full youtube scope is here.
        /// </summary>
        public class Scope
        {
            /// <summary>Manage your YouTube account.</summary>
            public const string Youtube = "https://www.googleapis.com/auth/youtube";
        }
    }

    /// <summary>A request that names the resource parts to write and give back.</summary>
    public abstract class PartRequest<TResponse> : StubServiceRequest<TResponse>
    {
        protected PartRequest(IClientService service, string methodName, string restPath, string httpMethod, string part, object body = null)
            : base(service, methodName, restPath, httpMethod, body)
        {
            Part = part;
        }

        /// <summary>
        /// The library declares part on each request class itself and has no shared base such as
        /// PartRequest.
        /// </summary>
        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; private set; }
    }

    public class LiveBroadcastsResource
    {
        private readonly IClientService _service;

        public LiveBroadcastsResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public virtual InsertRequest Insert(LiveBroadcast body, string part)
        {
            return new InsertRequest(_service, body, part);
        }

        public virtual UpdateRequest Update(LiveBroadcast body, string part)
        {
            return new UpdateRequest(_service, body, part);
        }

        /// <summary>Binds a stream to the broadcast, or unbinds it when no StreamId is set.</summary>
        public virtual BindRequest Bind(string id, string part)
        {
            return new BindRequest(_service, id, part);
        }

        public virtual TransitionRequest Transition(TransitionRequest.BroadcastStatusEnum broadcastStatus, string id, string part)
        {
            return new TransitionRequest(_service, broadcastStatus, id, part);
        }

        public virtual DeleteRequest Delete(string id)
        {
            return new DeleteRequest(_service, id);
        }

        public class ListRequest : PartRequest<LiveBroadcastListResponse>
        {
            public ListRequest(IClientService service, string part)
                : base(service, "list", "liveBroadcasts", "GET", part)
            {
            }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; set; }

            [RequestParameter("mine", RequestParameterType.Query)]
            public virtual bool? Mine { get; set; }

            [RequestParameter("default", RequestParameterType.Query)]
            public virtual bool? Default { get; set; }

            [RequestParameter("broadcastStatus", RequestParameterType.Query)]
            public virtual BroadcastStatusEnum? BroadcastStatus { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual uint? MaxResults { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public enum BroadcastStatusEnum
            {
                [StringValue("active")]
                Active,
                [StringValue("all")]
                All,
                [StringValue("completed")]
                Completed,
                [StringValue("upcoming")]
                Upcoming
            }
        }

        public class InsertRequest : PartRequest<LiveBroadcast>
        {
            public InsertRequest(IClientService service, LiveBroadcast body, string part)
                : base(service, "insert", "liveBroadcasts", "POST", part, body)
            {
            }
        }

        public class UpdateRequest : PartRequest<LiveBroadcast>
        {
            public UpdateRequest(IClientService service, LiveBroadcast body, string part)
                : base(service, "update", "liveBroadcasts", "PUT", part, body)
            {
            }
        }

        public class BindRequest : PartRequest<LiveBroadcast>
        {
            public BindRequest(IClientService service, string id, string part)
                : base(service, "bind", "liveBroadcasts/bind", "POST", part)
            {
                Id = id;
            }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; private set; }

            [RequestParameter("streamId", RequestParameterType.Query)]
            public virtual string StreamId { get; set; }
        }

        public class TransitionRequest : PartRequest<LiveBroadcast>
        {
            public TransitionRequest(IClientService service, BroadcastStatusEnum broadcastStatus, string id, string part)
                : base(service, "transition", "liveBroadcasts/transition", "POST", part)
            {
                BroadcastStatus = broadcastStatus;
                Id = id;
            }

            [RequestParameter("broadcastStatus", RequestParameterType.Query)]
            public virtual BroadcastStatusEnum BroadcastStatus { get; private set; }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; private set; }

            public enum BroadcastStatusEnum
            {
                [StringValue("complete")]
                Complete,
                [StringValue("live")]
                Live,
                [StringValue("testing")]
                Testing
            }
        }

        public class DeleteRequest : StubServiceRequest<string>
        {
            public DeleteRequest(IClientService service, string id)
                : base(service, "delete", "liveBroadcasts", "DELETE")
            {
                Id = id;
            }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; private set; }
        }
    }

    public class LiveStreamsResource
    {
        private readonly IClientService _service;

        public LiveStreamsResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public virtual InsertRequest Insert(LiveStream body, string part)
        {
            return new InsertRequest(_service, body, part);
        }

        public virtual UpdateRequest Update(LiveStream body, string part)
        {
            return new UpdateRequest(_service, body, part);
        }

        public class ListRequest : PartRequest<LiveStreamListResponse>
        {
            public ListRequest(IClientService service, string part)
                : base(service, "list", "liveStreams", "GET", part)
            {
            }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; set; }

            [RequestParameter("mine", RequestParameterType.Query)]
            public virtual bool? Mine { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual uint? MaxResults { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }

        public class InsertRequest : PartRequest<LiveStream>
        {
            public InsertRequest(IClientService service, LiveStream body, string part)
                : base(service, "insert", "liveStreams", "POST", part, body)
            {
            }
        }

        public class UpdateRequest : PartRequest<LiveStream>
        {
            public UpdateRequest(IClientService service, LiveStream body, string part)
                : base(service, "update", "liveStreams", "PUT", part, body)
            {
            }
        }
    }

    public class VideosResource
    {
        private readonly IClientService _service;

        public VideosResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public virtual UpdateRequest Update(Video body, string part)
        {
            return new UpdateRequest(_service, body, part);
        }

        /// <summary>Uploads a video and its metadata through the resumable upload protocol.</summary>
        public virtual InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType)
        {
            return new InsertMediaUpload(_service, body, part, stream, contentType);
        }

        /// <summary>
        /// The library's videos.list request also takes pageToken, chart and other filters; this
        /// one sends only part, id and maxResults, so only the first page can be asked for.
        /// </summary>
        public class ListRequest : PartRequest<VideoListResponse>
        {
            public ListRequest(IClientService service, string part)
                : base(service, "list", "videos", "GET", part)
            {
            }

            [RequestParameter("id", RequestParameterType.Query)]
            public virtual string Id { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual uint? MaxResults { get; set; }
        }

        public class UpdateRequest : PartRequest<Video>
        {
            public UpdateRequest(IClientService service, Video body, string part)
                : base(service, "update", "videos", "PUT", part, body)
            {
            }
        }

        public class InsertMediaUpload : ResumableUpload<Video, Video>
        {
            public InsertMediaUpload(IClientService service, Video body, string part, Stream stream, string contentType)
                : base(service, "/upload/youtube/v3/videos", "POST", stream, contentType)
            {
                Body = body;
                Part = part;
            }

            [RequestParameter("part", RequestParameterType.Query)]
            public virtual string Part { get; private set; }

            [RequestParameter("autoLevels", RequestParameterType.Query)]
            public virtual bool? AutoLevels { get; set; }

            [RequestParameter("notifySubscribers", RequestParameterType.Query)]
            public virtual bool? NotifySubscribers { get; set; }

            [RequestParameter("stabilize", RequestParameterType.Query)]
            public virtual bool? Stabilize { get; set; }
        }
    }

    public class VideoCategoriesResource
    {
        private readonly IClientService _service;

        public VideoCategoriesResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public class ListRequest : PartRequest<VideoCategoryListResponse>
        {
            public ListRequest(IClientService service, string part)
                : base(service, "list", "videoCategories", "GET", part)
            {
            }

            [RequestParameter("regionCode", RequestParameterType.Query)]
            public virtual string RegionCode { get; set; }
        }
    }
}

namespace Google.Apis.YouTube.v3.Data
{
    public class LiveBroadcastListResponse
    {
        [JsonProperty("items")]
        public IList<LiveBroadcast> Items { get; set; }

        [JsonProperty("nextPageToken")]
        public string NextPageToken { get; set; }
    }

    /// <summary>
    /// Unlike the library's data classes, the ones here carry no kind or etag, and their properties
    /// are not virtual.
    /// </summary>
    public class LiveBroadcast
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("snippet")]
        public LiveBroadcastSnippet Snippet { get; set; }

        [JsonProperty("status")]
        public LiveBroadcastStatus Status { get; set; }

        [JsonProperty("contentDetails")]
        public LiveBroadcastContentDetails ContentDetails { get; set; }
    }

    public class LiveBroadcastSnippet
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("scheduledStartTime")]
        public DateTime? ScheduledStartTime { get; set; }

        [JsonProperty("scheduledEndTime")]
        public DateTime? ScheduledEndTime { get; set; }

        [JsonProperty("isDefaultBroadcast")]
        public bool? IsDefaultBroadcast { get; set; }
    }

    public class LiveBroadcastStatus
    {
        [JsonProperty("privacyStatus")]
        public string PrivacyStatus { get; set; }

        [JsonProperty("lifeCycleStatus")]
        public string LifeCycleStatus { get; set; }
    }

    public class LiveBroadcastContentDetails
    {
        [JsonProperty("boundStreamId")]
        public string BoundStreamId { get; set; }

        [JsonProperty("monitorStream")]
        public MonitorStreamInfo MonitorStream { get; set; }

        [JsonProperty("enableDvr")]
        public bool? EnableDvr { get; set; }

        [JsonProperty("recordFromStart")]
        public bool? RecordFromStart { get; set; }

        [JsonProperty("enableContentEncryption")]
        public bool? EnableContentEncryption { get; set; }

        /// <summary>
        /// The library names this property Projection; both names map to the JSON key projection.
        /// </summary>
        [JsonProperty("projection")]
        public string ProjectionFormat { get; set; }

        [JsonProperty("enableEmbed")]
        public bool? EnableEmbed { get; set; }

        [JsonProperty("startWithSlate")]
        public bool? StartWithSlate { get; set; }

        [JsonProperty("enableLowLatency")]
        public bool? EnableLowLatency { get; set; }

        [JsonProperty("latencyPreference")]
        public string LatencyPreference { get; set; }
    }

    public class MonitorStreamInfo
    {
        [JsonProperty("enableMonitorStream")]
        public bool? EnableMonitorStream { get; set; }

        [JsonProperty("broadcastStreamDelayMs")]
        public uint? BroadcastStreamDelayMs { get; set; }
    }

    public class LiveStreamListResponse
    {
        [JsonProperty("items")]
        public IList<LiveStream> Items { get; set; }

        [JsonProperty("nextPageToken")]
        public string NextPageToken { get; set; }
    }

    public class LiveStream
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("snippet")]
        public LiveStreamSnippet Snippet { get; set; }

        [JsonProperty("cdn")]
        public CdnSettings Cdn { get; set; }
    }

    public class LiveStreamSnippet
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class CdnSettings
    {
        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("frameRate")]
        public string FrameRate { get; set; }

        [JsonProperty("ingestionInfo")]
        public IngestionInfo IngestionInfo { get; set; }

        [JsonProperty("ingestionType")]
        public string IngestionType { get; set; }

        [JsonProperty("resolution")]
        public string Resolution { get; set; }
    }

    public class IngestionInfo
    {
        [JsonProperty("ingestionAddress")]
        public string IngestionAddress { get; set; }

        [JsonProperty("streamName")]
        public string StreamName { get; set; }
    }

    public class VideoListResponse
    {
        [JsonProperty("items")]
        public IList<Video> Items { get; set; }
    }

    /// <summary>
    /// A video here has five parts; the library's Video also has others, such as contentDetails and
    /// statistics, which are dropped when a response is read.
    /// </summary>
    public class Video
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("snippet")]
        public VideoSnippet Snippet { get; set; }

        [JsonProperty("status")]
        public VideoStatus Status { get; set; }

        [JsonProperty("recordingDetails")]
        public VideoRecordingDetails RecordingDetails { get; set; }

        [JsonProperty("liveStreamingDetails")]
        public VideoLiveStreamingDetails LiveStreamingDetails { get; set; }
    }

    public class VideoSnippet
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("tags")]
        public IList<string> Tags { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }
    }

    public class VideoStatus
    {
        [JsonProperty("embeddable")]
        public bool? Embeddable { get; set; }

        [JsonProperty("license")]
        public string License { get; set; }

        [JsonProperty("privacyStatus")]
        public string PrivacyStatus { get; set; }

        [JsonProperty("publicStatsViewable")]
        public bool? PublicStatsViewable { get; set; }

        [JsonProperty("publishAt")]
        public DateTime? PublishAt { get; set; }
    }

    public class VideoRecordingDetails
    {
        [JsonProperty("location")]
        public GeoPoint Location { get; set; }

        [JsonProperty("locationDescription")]
        public string LocationDescription { get; set; }

        [JsonProperty("recordingDate")]
        public DateTime? RecordingDate { get; set; }
    }

    public class GeoPoint
    {
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }
    }

    public class VideoLiveStreamingDetails
    {
        [JsonProperty("concurrentViewers")]
        public ulong? ConcurrentViewers { get; set; }
    }

    public class VideoCategoryListResponse
    {
        [JsonProperty("items")]
        public IList<VideoCategory> Items { get; set; }
    }

    public class VideoCategory
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("snippet")]
        public VideoCategorySnippet Snippet { get; set; }
    }

    public class VideoCategorySnippet
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
