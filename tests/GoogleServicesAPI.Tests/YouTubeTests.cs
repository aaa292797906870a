/*
 * Drives YouTubeClient's live-broadcast, live-stream, video, category and upload calls against the
 * in-memory server and checks the results, including the null or false result and the
 * LastException that a refused call leaves. Each test signs in under its own yt- login, so it
 * works on a fresh account whose only broadcast at the start is its default one. Uploads complete
 * in the background, so those tests collect OnVideoUploadCompleted events in a BlockingCollection
 * and wait up to ten seconds for each.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Google;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3.Data;
using GoogleServicesAPI.YouTube;
using Xunit;
using static Google.Apis.YouTube.v3.LiveBroadcastsResource;
using static GoogleServicesAPI.Tests.ServerFixture;
using static GoogleServicesAPI.YouTube.YouTubeClient;

#pragma warning disable CS0612 // the obsolete List and format overloads are jobs of their own

namespace GoogleServicesAPI.Tests
{
    [Collection("server")]
    public class YouTubeTests
    {
        private readonly ServerFixture _fixture;

        public YouTubeTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Logins passed here must differ between tests, because the server keeps each account,
        /// keyed by login, for its whole life.
        /// </summary>
        private static YouTubeClient SignedIn(string login)
        {
            return SignIn(new YouTubeClient(ClientId, ClientSecret), login);
        }

        /// <summary>
        /// Schedules the broadcast to start one hour from now and end an hour later, unlisted with
        /// an empty description; category and tags stay null unless given.
        /// </summary>
        private static LiveBroadcast Insert(YouTubeClient client, string title, string category = null, string tags = null)
        {
            return client.InsertLiveBroadcast(title, "", DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(2), YouTubeVideoPrivacy.Unlisted, category, tags);
        }

        [Fact]
        public void BroadcastListsComeInPages()
        {
            var client = SignedIn("yt-lists");
            string[] ids = Enumerable.Range(0, 6).Select(i => Insert(client, "show " + i).Id).ToArray();

            Assert.True(client.GetDefaultLiveBroadcast().Snippet.IsDefaultBroadcast);
            // Seven is the six inserted broadcasts plus the default broadcast checked just above,
            // which also counts as upcoming.
            Assert.Equal(7, client.GetOwnedLiveBroadcasts().Count());
            Assert.Equal(7, client.GetLiveBroadcasts(ListRequest.BroadcastStatusEnum.Upcoming).Count());
            Assert.Equal(new[] { "show 1", "show 5" }, client.GetLiveBroadcasts(new[] { ids[1], ids[5] }).Select(b => b.Snippet.Title));

            LiveBroadcastListResponse first = client.ListLiveBroadcasts(mine: true);
            // The first page is expected to hold five items, the YouTube API's default maxResults,
            // and its next-page token leads to the remaining two.
            Assert.Equal(5, first.Items.Count);
            Assert.Equal(2, client.ListLiveBroadcasts(mine: true, pageToken: first.NextPageToken).Items.Count);
            Assert.Equal("show 3", client.ListLiveBroadcasts(ids[3]).Items.Single().Snippet.Title);
            Assert.True(client.ListLiveBroadcasts(getDefault: true).Items.Single().Snippet.IsDefaultBroadcast);
        }

        [Fact]
        public void InsertAndUpdatePutCategoryAndTagsOnTheVideo()
        {
            var client = SignedIn("yt-insert");
            // Tags go in as one comma-separated string and are expected back on the video as
            // separate tags; the video has the broadcast's id.
            LiveBroadcast broadcast = OnBlockedContext(() => Insert(client, "Insert", "20", "games,live"));
            Assert.Equal("unlisted", broadcast.Status.PrivacyStatus);
            Video video = OnBlockedContext(() => client.GetVideo(broadcast.Id));
            Assert.Equal("20", video.Snippet.CategoryId);
            Assert.Equal(new[] { "games", "live" }, video.Snippet.Tags);

            // EnableLowLatency is expected to become the ultraLow latency preference, and fields
            // that are not set, such as privacy, keep their values.
            LiveBroadcast updated = client.UpdateLiveBroadcast(broadcast, new LiveBroadcastProperties { Title = "Updated", Category = "10", Tags = new[] { "music" }, EnableLowLatency = true, EnableContentEncryption = true });
            Assert.Equal("Updated", updated.Snippet.Title);
            Assert.True(updated.ContentDetails.EnableContentEncryption);
            Assert.NotEqual("360", updated.ContentDetails.ProjectionFormat);
            Assert.Equal("ultraLow", updated.ContentDetails.LatencyPreference);
            Assert.Equal("unlisted", updated.Status.PrivacyStatus);
            Assert.Equal("10", client.GetVideo(broadcast.Id).Snippet.CategoryId);
            Assert.Equal(new[] { "music" }, client.GetVideo(broadcast.Id).Snippet.Tags);

            LiveBroadcast encrypted = client.InsertLiveBroadcast("Encrypted", "", DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(2), YouTubeVideoPrivacy.Unlisted, null, null, enableContentEncryption: true);
            Assert.True(encrypted.ContentDetails.EnableContentEncryption);
            Assert.NotEqual("360", encrypted.ContentDetails.ProjectionFormat);
        }

        [Fact]
        public void ABoundBroadcastGoesLiveAndIsDeleted()
        {
            var client = SignedIn("yt-live");
            LiveBroadcast broadcast = Insert(client, "Live");
            LiveStream stream = client.InsertLiveStream("Camera", "", LiveStreamCdnResolution.Resolution720p, LiveStreamCdnFrameRate.FrameRate30fps);

            // The broadcast moves through testing, live and complete only while a stream is bound,
            // and its video is gone once it is deleted.
            Assert.Equal(stream.Id, client.BindLiveBroadcast(broadcast.Id, stream.Id).ContentDetails.BoundStreamId);
            Assert.Equal("testing", client.TransitionLiveBroadcast(broadcast.Id, TransitionRequest.BroadcastStatusEnum.Testing).Status.LifeCycleStatus);
            Assert.Equal("live", client.TransitionLiveBroadcast(broadcast.Id, TransitionRequest.BroadcastStatusEnum.Live).Status.LifeCycleStatus);
            // A live broadcast with no viewers reports 0, unlike the null given for a broadcast
            // that never went live.
            Assert.Equal(0UL, client.GetConcurrentViewers(broadcast.Id));
            Assert.Single(client.GetLiveBroadcasts(ListRequest.BroadcastStatusEnum.Active));
            Assert.Equal("complete", client.TransitionLiveBroadcast(broadcast.Id, TransitionRequest.BroadcastStatusEnum.Complete).Status.LifeCycleStatus);
            Assert.Null(client.UnbindLiveBroadcast(broadcast.Id).ContentDetails.BoundStreamId);

            Assert.True(client.DeleteLiveBroadcast(broadcast.Id));
            Assert.Empty(client.GetLiveBroadcasts(new[] { broadcast.Id }));
            Assert.Null(client.GetVideo(broadcast.Id));
        }

        [Fact]
        public void RefusedCallsGiveNullOrFalseWithTheirError()
        {
            var client = SignedIn("yt-refused");
            LiveBroadcast broadcast = Insert(client, "Unbound");

            // An unbound broadcast can't go live: the client returns null and keeps the
            // GoogleApiException, whose first error reason names the inactive stream.
            Assert.Null(client.TransitionLiveBroadcast(broadcast.Id, TransitionRequest.BroadcastStatusEnum.Live));
            Assert.Equal("errorStreamInactive", Assert.IsType<GoogleApiException>(client.LastException).Error.Errors[0].Reason);
            Assert.Null(client.GetConcurrentViewers(broadcast.Id));
            // Deleting an unknown id gives false, and the exception keeps the 404 status.
            Assert.False(client.DeleteLiveBroadcast("no-such-broadcast"));
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<GoogleApiException>(client.LastException).HttpStatusCode);
        }

        [Fact]
        public void LiveStreamsAreInsertedUpdatedAndListed()
        {
            var client = SignedIn("yt-streams");
            LiveStream stream = client.InsertLiveStream("Camera", "", LiveStreamCdnResolution.Resolution1080p, LiveStreamCdnFrameRate.FrameRate60fps);
            // The ingestion address points at the local server, and updating the stream keeps its
            // stream name.
            Assert.StartsWith("rtmp://127.0.0.1/", stream.Cdn.IngestionInfo.IngestionAddress);
            Assert.NotEmpty(stream.Cdn.IngestionInfo.StreamName);
            Assert.Equal("60fps", stream.Cdn.FrameRate);

            LiveStream updated = client.UpdateLiveStream(stream, "Camera 2", "", LiveStreamCdnResolution.Variable, LiveStreamCdnFrameRate.Variable);
            Assert.Equal("Camera 2", updated.Snippet.Title);
            Assert.Equal("variable", updated.Cdn.Resolution);
            Assert.Equal(stream.Cdn.IngestionInfo.StreamName, updated.Cdn.IngestionInfo.StreamName);

            LiveStream old = client.InsertLiveStream("Old", "", LiveStreamCdnFormat.Format480p);
            Assert.Equal("480p", old.Cdn.Format);
            Assert.Equal("720p", client.UpdateLiveStream(old, "Old", "", LiveStreamCdnFormat.Format720p).Cdn.Format);

            // Streams are listed in the order they were inserted, and a page size of 1 puts one
            // stream on each page.
            Assert.Equal(new[] { "Camera 2", "Old" }, client.GetOwnedLiveStreams().Select(s => s.Snippet.Title));
            Assert.Equal("Old", client.GetLiveStreams(new[] { old.Id }).Single().Snippet.Title);
            LiveStreamListResponse first = client.ListLiveStreams(true, 1);
            Assert.Equal("Camera 2", first.Items.Single().Snippet.Title);
            Assert.Equal("Old", client.ListLiveStreams(true, 1, first.NextPageToken).Items.Single().Snippet.Title);
            Assert.Equal("Camera 2", client.ListLiveStreams(stream.Id).Items.Single().Snippet.Title);
        }

        [Fact]
        public void VideosAndCategories()
        {
            var client = SignedIn("yt-videos");
            Video video = client.GetVideo(Insert(client, "Video").Id);

            // Only the description, license and location are set, so the title is expected to stay
            // Video; CreativeCommon maps to the API value creativeCommon.
            Video updated = client.UpdateVideo(video, new VideoProperties { Description = "Described", License = YouTubeVideoLicense.CreativeCommon, Latitude = 1.5, Longitude = 2.5 });
            Assert.Equal("Video", updated.Snippet.Title);
            Assert.Equal("Described", updated.Snippet.Description);
            Assert.Equal("creativeCommon", updated.Status.License);
            Assert.Equal(2.5, client.GetVideo(video.Id).RecordingDetails.Location.Longitude);

            // Category names are keyed by category id as a string.
            Assert.Equal("Music", client.GetCategoryNames()["10"]);
        }

        [Fact]
        public void UploadsFromAFileAndAStreamComplete()
        {
            var client = SignedIn("yt-upload");
            var completed = new System.Collections.Concurrent.BlockingCollection<VideoUploadCompletedEventArgs>();
            client.OnVideoUploadCompleted += (sender, e) => completed.Add(e);
            // MinimumChunkSize in Google.Apis is 256 KiB, so the data is 3 × 262,144 + 5 = 786,437
            // bytes and ends 5 bytes past a whole number of minimum chunks. BytesSent must still
            // reach the full length.
            byte[] data = new byte[3 * ResumableUpload.MinimumChunkSize + 5];
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);

            // The using block disposes the upload before the temporary file is deleted.
            using (IUploadInstance fromFile = client.UploadVideo(path, new VideoProperties { Title = "From a file" }, new UploadVideoOptions { MinChunkCount = 2 }))
            {
                Assert.Equal(path, fromFile.FilePath);
                // The completion event carries the same upload instance and the new video, whose
                // title is then read back from the server.
                Assert.True(completed.TryTake(out VideoUploadCompletedEventArgs e, 10000));
                Assert.Same(fromFile, e.UploadInstance);
                Assert.Equal(UploadStatus.Completed, fromFile.UploadStatus);
                Assert.Equal(data.Length, fromFile.BytesSent);
                Assert.Equal("From a file", client.GetVideo(e.Video.Id).Snippet.Title);
            }
            File.Delete(path);

            // A stream upload has no file path, its ContentLength is the stream's length, and the
            // finished video is expected to have the privacy given.
            IUploadInstance fromStream = client.UploadVideo(new MemoryStream(data), new VideoProperties { Title = "From a stream", Privacy = YouTubeVideoPrivacy.Private }, new UploadVideoOptions { NotifySubscribers = false });
            Assert.True(completed.TryTake(out VideoUploadCompletedEventArgs streamed, 10000));
            Assert.Null(fromStream.FilePath);
            Assert.Equal(data.Length, fromStream.ContentLength);
            Assert.Equal("private", streamed.Video.Status.PrivacyStatus);
        }

        [Fact]
        public void ACancelledUploadEndsWithoutAVideo()
        {
            var client = SignedIn("yt-cancel");
            var completed = new System.Collections.Concurrent.BlockingCollection<VideoUploadCompletedEventArgs>();
            client.OnVideoUploadCompleted += (sender, e) => completed.Add(e);

            // The data is 200 minimum chunks (50 MiB), so the upload is still running when it is
            // cancelled; CancelUpload is expected to return the status name Failed.
            IUploadInstance upload = client.UploadVideo(new MemoryStream(new byte[200 * ResumableUpload.MinimumChunkSize]), new VideoProperties { Title = "Cancelled" }, new UploadVideoOptions());
            Assert.Equal("Failed", upload.CancelUpload());
            // A cancelled upload still raises the completion event, with no video and an exception
            // that is, or derives from, OperationCanceledException.
            Assert.True(completed.TryTake(out VideoUploadCompletedEventArgs e, 10000));
            Assert.Null(e.Video);
            Assert.IsAssignableFrom<OperationCanceledException>(upload.Exception);
            upload.Dispose();
            Assert.True(upload.Disposed);
        }

        [Fact]
        public void NothingIsAskedWhenNotAuthorized()
        {
            // This client never signs in, so each call is expected to give null or false and leave
            // LastException null, as no call is refused.
            var client = new YouTubeClient(ClientId, ClientSecret);

            Assert.Null(client.GetOwnedLiveBroadcasts());
            Assert.Null(client.GetDefaultLiveBroadcast());
            Assert.Null(client.InsertLiveStream("Camera", "", LiveStreamCdnResolution.Resolution720p, LiveStreamCdnFrameRate.FrameRate30fps));
            Assert.Null(client.UpdateLiveBroadcast(new LiveBroadcast(), new LiveBroadcastProperties()));
            Assert.False(client.DeleteLiveBroadcast("any"));
            Assert.Null(client.GetCategoryNames());
            Assert.Null(client.UploadVideo(new MemoryStream(), new VideoProperties(), new UploadVideoOptions()));
            Assert.Null(client.LastException);
        }
    }
}
