using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;

namespace GoogleServicesAPI.YouTube
{
    /// <summary>
    /// A client for connecting to the YouTube Data API (v3).
    /// </summary>
    public partial class YouTubeClient
    {
        /// <summary>
        /// Initializes a new YouTube client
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
        public YouTubeClient(string clientIdentifier, string clientSecret, string accessToken = null, string refreshToken = null, DateTime? accessTokenIssued = null, DateTime? accessTokenExpiry = null, string backupClientIdentifier = null, string backupClientSecret = null, Uri backupTokenServerUri = null, string apiKey = null)
            : base(clientIdentifier, clientSecret, new[] { YouTubeService.Scope.Youtube }, accessToken, refreshToken, accessTokenIssued, accessTokenExpiry, backupClientIdentifier, backupClientSecret, backupTokenServerUri, apiKey)
        { }

        #region Enums

        /// <summary>
        /// How a video or broadcast can be viewed.
        /// </summary>
        public enum YouTubeVideoPrivacy
        {
            [StringValue("public")]
            Public,
            [StringValue("unlisted")]
            Unlisted,
            [StringValue("private")]
            Private
        }

        /// <summary>
        /// A video's license.
        /// </summary>
        public enum YouTubeVideoLicense
        {
            [StringValue("youtube")]
            YouTube,
            [StringValue("creativeCommon")]
            CreativeCommon
        }

        /// <summary>
        /// The resolution of the video that a live stream sends.
        /// </summary>
        public enum LiveStreamCdnResolution
        {
            [StringValue("240p")]
            Resolution240p,
            [StringValue("360p")]
            Resolution360p,
            [StringValue("480p")]
            Resolution480p,
            [StringValue("720p")]
            Resolution720p,
            [StringValue("1080p")]
            Resolution1080p,
            [StringValue("1440p")]
            Resolution1440p,
            [StringValue("2160p")]
            Resolution2160p,
            [StringValue("variable")]
            Variable
        }

        /// <summary>
        /// The frame rate of the video that a live stream sends.
        /// </summary>
        public enum LiveStreamCdnFrameRate
        {
            [StringValue("30fps")]
            FrameRate30fps,
            [StringValue("60fps")]
            FrameRate60fps,
            [StringValue("variable")]
            Variable
        }

        /// <summary>
        /// The older format of a live stream, which the resolution and frame rate replace.
        /// </summary>
        public enum LiveStreamCdnFormat
        {
            [StringValue("240p")]
            Format240p,
            [StringValue("360p")]
            Format360p,
            [StringValue("480p")]
            Format480p,
            [StringValue("720p")]
            Format720p,
            [StringValue("1080p")]
            Format1080p,
            [StringValue("1440p")]
            Format1440p,
            [StringValue("2160p")]
            Format2160p
        }

        #endregion

        #region Videos

        public Video GetVideo(string id)
        {
            return RunTaskSynchronously(() => GetVideoAsync(id));
        }

        /// <summary>
        /// Reads the snippet, status and recording details of the video with this id. The result is
        /// null when no video has that id.
        /// </summary>
        public async Task<Video> GetVideoAsync(string id)
        {
            return await ExecuteWithExceptionHandlingAsync<Video>(async () =>
            {
                if (!Authorized)
                    return null;

                VideosResource.ListRequest request = CreateYouTubeService().Videos.List("snippet,status,recordingDetails");
                request.Id = id;
                VideoListResponse response = await request.ExecuteAsync().ConfigureAwait(false);

                return response.Items.FirstOrDefault();
            }).ConfigureAwait(false);
        }

        public Video UpdateVideo(Video video, VideoProperties propertiesToUpdate)
        {
            return RunTaskSynchronously(() => UpdateVideoAsync(video, propertiesToUpdate));
        }

        /// <summary>
        /// Puts each non-null property on the given video, which changes in place, and sends it. The
        /// result is the video as the service stored it.
        /// </summary>
        public async Task<Video> UpdateVideoAsync(Video video, VideoProperties propertiesToUpdate)
        {
            return await ExecuteWithExceptionHandlingAsync<Video>(async () =>
            {
                if (!Authorized)
                    return null;

                ApplyVideoProperties(video, propertiesToUpdate);

                VideosResource.UpdateRequest request = CreateYouTubeService().Videos.Update(video, "snippet,status,recordingDetails");
                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public Dictionary<string, string> GetCategoryNames(string regionCode = "US")
        {
            return RunTaskSynchronously(() => GetCategoryNamesAsync(regionCode));
        }

        /// <summary>
        /// The video categories of the region, as their ids to their titles.
        /// </summary>
        public async Task<Dictionary<string, string>> GetCategoryNamesAsync(string regionCode = "US")
        {
            return await ExecuteWithExceptionHandlingAsync<Dictionary<string, string>>(async () =>
            {
                if (!Authorized)
                    return null;

                VideoCategoriesResource.ListRequest request = CreateYouTubeService().VideoCategories.List("snippet");
                request.RegionCode = regionCode;
                VideoCategoryListResponse response = await request.ExecuteAsync().ConfigureAwait(false);

                return response.Items.ToDictionary(category => category.Id, category => category.Snippet.Title);
            }).ConfigureAwait(false);
        }

        #endregion

        #region Uploads

        public IUploadInstance UploadVideo(string filePath, VideoProperties properties, UploadVideoOptions options)
        {
            return RunTaskSynchronously(() => UploadVideoAsync(filePath, properties, options));
        }

        /// <summary>
        /// Starts uploading the file in the background. The file is opened here and closed when the
        /// upload instance is disposed.
        /// </summary>
        public async Task<IUploadInstance> UploadVideoAsync(string filePath, VideoProperties properties, UploadVideoOptions options)
        {
            return await UploadVideoAsyncInternal(() => File.OpenRead(filePath), filePath, properties, options);
        }

        public IUploadInstance UploadVideo(Stream stream, VideoProperties properties, UploadVideoOptions options)
        {
            return RunTaskSynchronously(() => UploadVideoAsync(stream, properties, options));
        }

        /// <summary>
        /// Starts uploading the stream in the background. The stream stays the caller's to close.
        /// </summary>
        public async Task<IUploadInstance> UploadVideoAsync(Stream stream, VideoProperties properties, UploadVideoOptions options)
        {
            return await UploadVideoAsyncInternal(() => stream, null, properties, options);
        }

        /// <summary>
        /// The stream is opened only after the authorization check passes. OnVideoUploadCompleted is
        /// raised when the upload ends, however it ends.
        /// </summary>
        private async Task<IUploadInstance> UploadVideoAsyncInternal(Func<Stream> openStream, string filePath, VideoProperties properties, UploadVideoOptions options)
        {
            return await ExecuteWithExceptionHandlingAsync<IUploadInstance>(() =>
            {
                if (!Authorized)
                    return Task.FromResult<IUploadInstance>(null);

                Video video = new Video();
                ApplyVideoProperties(video, properties);
                Stream stream = openStream();

                VideosResource.InsertMediaUpload upload = CreateYouTubeService().Videos.Insert(video, "snippet,status,recordingDetails", stream, "video/*");
                upload.AutoLevels = options.AutoLevels;
                upload.NotifySubscribers = options.NotifySubscribers;
                upload.Stabilize = options.Stabilize;

                // The chunk is no larger than MaxChunkSize, nor than the length split into
                // MinChunkCount parts, and is kept a multiple of the minimum chunk size.
                int chunkSize = options.MaxChunkSize ?? ResumableUpload.DefaultChunkSize;
                if (options.MinChunkCount > 0 && stream.CanSeek)
                    chunkSize = (int)Math.Min(chunkSize, stream.Length / options.MinChunkCount.Value);
                upload.ChunkSize = Math.Max(ResumableUpload.MinimumChunkSize, chunkSize - chunkSize % ResumableUpload.MinimumChunkSize);

                return Task.FromResult<IUploadInstance>(new UploadInstance(this, upload, stream, filePath));
            });
        }

        /// <summary>
        /// Follows one upload, which starts when the instance is made.
        /// </summary>
        private class UploadInstance : IUploadInstance
        {
            private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
            private readonly Stream _stream;
            private readonly Task<IUploadProgress> _uploadTask;
            private IUploadProgress _progress;

            public UploadInstance(YouTubeClient client, VideosResource.InsertMediaUpload upload, Stream stream, string filePath)
            {
                _stream = stream;
                FilePath = filePath;
                ContentLength = stream.CanSeek ? stream.Length : -1;
                upload.ProgressChanged += progress => _progress = progress;

                _uploadTask = upload.UploadAsync(_cancellation.Token);
                _uploadTask.ContinueWith(task =>
                {
                    _progress = task.Result;
                    VideoUploadCompletedEventHandler handler = client.OnVideoUploadCompleted;
                    if (handler != null)
                        handler(client, new VideoUploadCompletedEventArgs(this, UploadStatus == UploadStatus.Completed ? upload.ResponseBody : null));
                });
            }

            public string FilePath { get; private set; }

            public long BytesSent { get { return _progress == null ? 0 : _progress.BytesSent; } }

            public long ContentLength { get; private set; }

            public UploadStatus UploadStatus { get { return _progress == null ? UploadStatus.NotStarted : _progress.Status; } }

            public Exception Exception { get { return _progress == null ? null : _progress.Exception; } }

            public bool Disposed { get; private set; }

            /// <summary>
            /// Cancels the upload and waits for it to stop.
            /// </summary>
            public string CancelUpload()
            {
                _cancellation.Cancel();
                _progress = _uploadTask.Result;
                return UploadStatus.ToString();
            }

            /// <summary>
            /// Stops the upload and closes the file that the instance opened.
            /// </summary>
            public void Dispose()
            {
                if (Disposed)
                    return;
                _cancellation.Cancel();
                if (FilePath != null)
                    _stream.Dispose();
                Disposed = true;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Puts each non-null property on the video's snippet, status and recording details.
        /// </summary>
        private static void ApplyVideoProperties(Video video, VideoProperties propertiesToUpdate)
        {
            VideoSnippet snippet = video.Snippet = video.Snippet ?? new VideoSnippet();
            if (propertiesToUpdate.Title != null)
                snippet.Title = propertiesToUpdate.Title;
            if (propertiesToUpdate.Description != null)
                snippet.Description = propertiesToUpdate.Description;
            if (propertiesToUpdate.Tags != null)
                snippet.Tags = propertiesToUpdate.Tags;
            if (propertiesToUpdate.CategoryId != null)
                snippet.CategoryId = propertiesToUpdate.CategoryId;

            VideoStatus status = video.Status = video.Status ?? new VideoStatus();
            if (propertiesToUpdate.Embeddable != null)
                status.Embeddable = propertiesToUpdate.Embeddable;
            if (propertiesToUpdate.License != null)
                status.License = ToStringParameter(propertiesToUpdate.License.Value);
            if (propertiesToUpdate.PublicStatsViewable != null)
                status.PublicStatsViewable = propertiesToUpdate.PublicStatsViewable;
            if (propertiesToUpdate.PublishAt != null)
                status.PublishAt = propertiesToUpdate.PublishAt;
            if (propertiesToUpdate.Privacy != null)
                status.PrivacyStatus = ToStringParameter(propertiesToUpdate.Privacy.Value);

            VideoRecordingDetails recordingDetails = video.RecordingDetails = video.RecordingDetails ?? new VideoRecordingDetails();
            if (propertiesToUpdate.LocationDescription != null)
                recordingDetails.LocationDescription = propertiesToUpdate.LocationDescription;
            if (propertiesToUpdate.Latitude != null || propertiesToUpdate.Longitude != null)
            {
                GeoPoint location = recordingDetails.Location = recordingDetails.Location ?? new GeoPoint();
                location.Latitude = propertiesToUpdate.Latitude ?? location.Latitude;
                location.Longitude = propertiesToUpdate.Longitude ?? location.Longitude;
            }
            if (propertiesToUpdate.RecordingDate != null)
                recordingDetails.RecordingDate = propertiesToUpdate.RecordingDate;
        }

        private YouTubeService CreateYouTubeService()
        {
            return new YouTubeService(GetInitializer());
        }

        private static CdnSettings CreateCdnSettings(LiveStreamCdnFormat format)
        {
            return new CdnSettings() { Format = ToStringParameter(format) };
        }

        /// <summary>
        /// Gives the API's string for a value of one of the enums above.
        /// </summary>
        private static string ToStringParameter(Enum value)
        {
            return Utilities.GetEnumStringValue(value);
        }

        #endregion
    }
}
