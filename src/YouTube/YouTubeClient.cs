/*
 * Wraps the YouTube Data API v3 live broadcast and live stream calls. Most operations pair an
 * async core with a blocking twin that hands the core to RunTaskSynchronously. Each core first
 * checks Authorized and returns null (or false for delete) when it is not set, then builds a
 * request on a service made for that call and runs inside ExecuteWithExceptionHandlingAsync.
 * Broadcast insert and update can then set category and tags on the broadcast's video, polling
 * until that video can be read. Stream insert and update build their CDN settings through
 * CreateCdnSettings, from a resolution and frame rate or from the legacy format enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;

namespace GoogleServicesAPI.YouTube
{
    public partial class YouTubeClient : GoogleAuth
    {
        public event VideoUploadCompletedEventHandler OnVideoUploadCompleted;

        #region LiveBroadcasts

        /// <summary>
        /// Returns one response page for a comma-separated id string; to read further pages the
        /// caller passes the NextPageToken of the previous response as pageToken.
        /// </summary>
        [Obsolete]
        public LiveBroadcastListResponse ListLiveBroadcasts(string id, LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus = null, uint? maxResults = null, string pageToken = null)
        {
            return ListLiveBroadcasts(id, null, null, broadcastStatus, maxResults, pageToken);
        }

        /// <summary>
        /// Same single-page listing, filtered by the mine flag instead of by ids.
        /// </summary>
        [Obsolete]
        public LiveBroadcastListResponse ListLiveBroadcasts(bool mine, LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus = null, uint? maxResults = null, string pageToken = null)
        {
            return ListLiveBroadcasts(null, mine, null, broadcastStatus, maxResults, pageToken);
        }

        /// <summary>
        /// Asks only for the default broadcast; no status, page size or page token is sent.
        /// </summary>
        [Obsolete]
        public LiveBroadcastListResponse ListLiveBroadcasts(bool getDefault)
        {
            return ListLiveBroadcasts(null, null, getDefault, null, null, null);
        }

        /// <summary>
        /// Funnels the three public listing overloads into one argument set, so exactly the filters
        /// each overload chose are non-null.
        /// </summary>
        [Obsolete]
        private LiveBroadcastListResponse ListLiveBroadcasts(string id, bool? mine, bool? getDefault, LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus, uint? maxResults, string pageToken)
        {
            // Blocks the caller until the async listing finishes.
            return RunTaskSynchronously(() => ListLiveBroadcastsAsync(id, mine, getDefault, broadcastStatus, maxResults, pageToken));
        }

        [Obsolete]
        private async Task<LiveBroadcastListResponse> ListLiveBroadcastsAsync(string id, bool? mine, bool? getDefault, LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus, uint? maxResults, string pageToken)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcastListResponse>(async () =>
            {
                if (!Authorized)
                    return null;

                // The part string asks for id, snippet, contentDetails and status, so returned
                // items carry all four sections.
                LiveBroadcastsResource.ListRequest request = CreateYouTubeService().LiveBroadcasts.List("id,snippet,contentDetails,status");
                // A null filter is left out of the query, so only the filters the calling overload
                // supplied narrow the result.
                request.Mine = mine;
                request.BroadcastStatus = broadcastStatus;
                request.Default = getDefault;
                request.MaxResults = maxResults;
                request.PageToken = pageToken;

                // The id filter is applied only when given; a null id keeps the request to the
                // mine, default and status filters.
                if (id != null)
                    request.Id = id;

                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists broadcasts by status alone, with no id, mine or default filter.
        /// </summary>
        public IEnumerable<LiveBroadcast> GetLiveBroadcasts(LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus)
        {
            return GetLiveBroadcasts(null, null, null, broadcastStatus);
        }

        /// <summary>
        /// A null or empty id sequence sends no id filter at all, so the request then carries no
        /// filter.
        /// </summary>
        public IEnumerable<LiveBroadcast> GetLiveBroadcasts(IEnumerable<string> broadcastIds)
        {
            return GetLiveBroadcasts(broadcastIds, null, null, null);
        }

        /// <summary>
        /// Picks the first broadcast of the default listing, or null when there is none.
        /// </summary>
        public LiveBroadcast GetDefaultLiveBroadcast()
        {
            IEnumerable<LiveBroadcast> broadcasts = GetLiveBroadcasts(null, null, true, null);
            // The list helper returns null when the client is not authorized, so this check keeps
            // FirstOrDefault from being called on null.
            if (broadcasts == null)
                return null;
            return broadcasts.FirstOrDefault();
        }

        /// <summary>
        /// Lists the broadcasts of the authorized account through the mine filter.
        /// </summary>
        public IEnumerable<LiveBroadcast> GetOwnedLiveBroadcasts()
        {
            return GetLiveBroadcasts(null, true, null, null);
        }

        /// <summary>
        /// Builds one list request from the chosen filters and hands it to the paging helper, which
        /// returns the broadcast items rather than a single response page.
        /// </summary>
        private IEnumerable<LiveBroadcast> GetLiveBroadcasts(IEnumerable<string> broadcastIds, bool? mine, bool? getDefault, LiveBroadcastsResource.ListRequest.BroadcastStatusEnum? broadcastStatus)
        {
            return ExecuteWithExceptionHandling<IEnumerable<LiveBroadcast>>(() =>
            {
                if (!Authorized)
                    return null;

                // The request is built on a new YouTubeService made from GetInitializer, not
                // through CreateYouTubeService as the async methods do.
                var request = new LiveBroadcastsResource.ListRequest(new YouTubeService(GetInitializer()), "id,snippet,contentDetails,status")
                {
                    Mine = mine,
                    BroadcastStatus = broadcastStatus,
                    Default = getDefault
                };
                // Ids are joined into the API's comma form: ["a1", "b2"] becomes "a1,b2". An empty
                // sequence sets no id, so Any() keeps an empty string out of the filter.
                if (broadcastIds != null && broadcastIds.Any())
                    request.Id = string.Join(",", broadcastIds);

                return GetAllItemsEnumerableFromPagedListRequest<LiveBroadcast>(request);
            });
        }

        /// <summary>
        /// Blocking counterpart of InsertLiveBroadcastAsync. The optional content settings stay
        /// null unless given, except LatencyPreference, which always gets a value.
        /// </summary>
        public LiveBroadcast InsertLiveBroadcast(string title, string description, DateTime startTime, DateTime endTime, YouTubeVideoPrivacy privacyStatus, string category, string tags,
            bool? enableMonitorStream = null, long? broadcastStreamDelayMs = null, bool? enableDvr = null, bool? recordFromStart = null, bool? enableContentEncryption = null, bool? enableEmbed = null, bool? startWithSlate = null, bool? enableLowLatency = null)
        {
            return RunTaskSynchronously(() => InsertLiveBroadcastAsync(title, description, startTime, endTime, privacyStatus, category, tags, enableMonitorStream, broadcastStreamDelayMs, enableDvr, recordFromStart, enableContentEncryption, enableEmbed, startWithSlate, enableLowLatency));
        }

        /// <summary>
        /// Builds the broadcast resource from the arguments, inserts it, and only then applies
        /// category and tags, which go on the video rather than on the broadcast.
        /// </summary>
        public async Task<LiveBroadcast> InsertLiveBroadcastAsync(string title, string description, DateTime startTime, DateTime endTime, YouTubeVideoPrivacy privacyStatus, string category, string tags,
            bool? enableMonitorStream, long? broadcastStreamDelayMs, bool? enableDvr, bool? recordFromStart, bool? enableContentEncryption, bool? enableEmbed, bool? startWithSlate, bool? enableLowLatency)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcast>(async () =>
            {
                if (!Authorized)
                    return null;

                // Null optional flags stay null on the resource; BroadcastStreamDelayMs is
                // narrowed from long? to uint? by an explicit cast, and a null enableLowLatency
                // yields LatencyPreference "normal", while true yields "ultraLow".
                LiveBroadcast liveBroadcast = new LiveBroadcast()
                {
                    Snippet = new LiveBroadcastSnippet() { Title = title, Description = description, ScheduledStartTime = startTime, ScheduledEndTime = endTime },
                    Status = new LiveBroadcastStatus() { PrivacyStatus = ToStringParameter(privacyStatus) },
                    ContentDetails = new LiveBroadcastContentDetails()
                    {
                        MonitorStream = new MonitorStreamInfo()
                        {
                            EnableMonitorStream = enableMonitorStream,
                            BroadcastStreamDelayMs = (uint?)broadcastStreamDelayMs
                        },
                        EnableDvr = enableDvr,
                        RecordFromStart = recordFromStart,
                        EnableContentEncryption = enableContentEncryption,
                        EnableEmbed = enableEmbed,
                        StartWithSlate = startWithSlate,
                        EnableLowLatency = enableLowLatency,
                        LatencyPreference = enableLowLatency.GetValueOrDefault() ? "ultraLow" : "normal"
                    }
                };

                // The insert asks for the same four parts as the listing, so the response holds
                // the new id needed by the video step.
                LiveBroadcastsResource.InsertRequest insertRequest = CreateYouTubeService().LiveBroadcasts.Insert(liveBroadcast, "id,snippet,contentDetails,status");
                LiveBroadcast insertResponse = await insertRequest.ExecuteAsync().ConfigureAwait(false);

                // With both category and tags null the video step is skipped, and with it the wait
                // of up to about four seconds.
                if (category != null || tags != null)
                {
                    // Tags are split on commas without trimming: "live,music" gives ["live",
                    // "music"], while "live, music" keeps the leading space in " music".
                    SetInsertedLiveBroadcastProperties(insertResponse, new VideoProperties() { CategoryId = category, Tags = tags == null ? null : tags.Split(',') });
                }

                // The inserted broadcast is returned even when the video step could not find the
                // video and changed nothing.
                return insertResponse;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks the broadcast's id up as a video and updates it with the given properties,
        /// retrying while no video comes back.
        /// </summary>
        private void SetInsertedLiveBroadcastProperties(LiveBroadcast entry, VideoProperties properties)
        {
            // must wait before the VOD of a broadcast is ready
            int nbErrors = 0;
            // The counter runs 0 to 3, so there are at most four lookups with a one-second sleep
            // after each miss; after the fourth miss the method returns without updating.
            while (nbErrors <= 3)
            {
                Video video = GetVideo(entry.Id);
                if (video != null)
                {
                    // The first successful lookup is updated and ends the loop; no further attempt
                    // is made even if UpdateVideo fails.
                    UpdateVideo(video, properties);
                    return;
                }

                // Thread.Sleep blocks the current thread, including when this is reached from the
                // async insert or update methods.
                System.Threading.Thread.Sleep(1000);
                nbErrors++;
            }
        }

        public LiveBroadcast UpdateLiveBroadcast(LiveBroadcast liveBroadcast, LiveBroadcastProperties propertiesToUpdate)
        {
            return RunTaskSynchronously(() => UpdateLiveBroadcastAsync(liveBroadcast, propertiesToUpdate));
        }

        /// <summary>
        /// The broadcast passed in is changed in place: missing sections are attached to it and the
        /// requested values written into it before it is sent, so the caller's object reflects the
        /// update even if the request fails.
        /// </summary>
        public async Task<LiveBroadcast> UpdateLiveBroadcastAsync(LiveBroadcast liveBroadcast, LiveBroadcastProperties propertiesToUpdate)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcast>(async () =>
            {
                if (!Authorized)
                    return null;

                // Each property that is set goes onto the broadcast, mapped as InsertLiveBroadcastAsync
                // maps it; the others keep their values.
                LiveBroadcastSnippet snippet = liveBroadcast.Snippet = liveBroadcast.Snippet ?? new LiveBroadcastSnippet();
                if (propertiesToUpdate.Title != null)
                    snippet.Title = propertiesToUpdate.Title;
                if (propertiesToUpdate.Description != null)
                    snippet.Description = propertiesToUpdate.Description;
                if (propertiesToUpdate.StartTime != null)
                    snippet.ScheduledStartTime = propertiesToUpdate.StartTime;
                if (propertiesToUpdate.EndTime != null)
                    snippet.ScheduledEndTime = propertiesToUpdate.EndTime;

                // Privacy is written only when the nullable value is present, converted to the API
                // string by ToStringParameter as on insert.
                LiveBroadcastStatus status = liveBroadcast.Status = liveBroadcast.Status ?? new LiveBroadcastStatus();
                if (propertiesToUpdate.PrivacyStatus != null)
                    status.PrivacyStatus = ToStringParameter(propertiesToUpdate.PrivacyStatus.Value);

                // Both contentDetails and its nested monitor stream are created when missing, so
                // the flag assignments below never dereference null.
                LiveBroadcastContentDetails contentDetails = liveBroadcast.ContentDetails = liveBroadcast.ContentDetails ?? new LiveBroadcastContentDetails();
                MonitorStreamInfo monitorStream = contentDetails.MonitorStream = contentDetails.MonitorStream ?? new MonitorStreamInfo();
                if (propertiesToUpdate.EnableMonitorStream != null)
                    monitorStream.EnableMonitorStream = propertiesToUpdate.EnableMonitorStream;
                if (propertiesToUpdate.BroadcastStreamDelayMs != null)
                    monitorStream.BroadcastStreamDelayMs = (uint?)propertiesToUpdate.BroadcastStreamDelayMs;
                if (propertiesToUpdate.EnableDvr != null)
                    contentDetails.EnableDvr = propertiesToUpdate.EnableDvr;
                if (propertiesToUpdate.RecordFromStart != null)
                    contentDetails.RecordFromStart = propertiesToUpdate.RecordFromStart;
                if (propertiesToUpdate.EnableContentEncryption != null)
                    contentDetails.EnableContentEncryption = propertiesToUpdate.EnableContentEncryption;
                if (propertiesToUpdate.EnableEmbed != null)
                    contentDetails.EnableEmbed = propertiesToUpdate.EnableEmbed;
                if (propertiesToUpdate.StartWithSlate != null)
                    contentDetails.StartWithSlate = propertiesToUpdate.StartWithSlate;
                // Low latency drives two fields together: true sets LatencyPreference to
                // "ultraLow", false to "normal", and a null value leaves both as they were.
                if (propertiesToUpdate.EnableLowLatency != null)
                {
                    contentDetails.EnableLowLatency = propertiesToUpdate.EnableLowLatency;
                    contentDetails.LatencyPreference = propertiesToUpdate.EnableLowLatency.Value ? "ultraLow" : "normal";
                }

                // The whole mutated broadcast is sent with the four parts, so values the caller
                // already held in those sections are sent back unchanged.
                LiveBroadcastsResource.UpdateRequest updateRequest = CreateYouTubeService().LiveBroadcasts.Update(liveBroadcast, "id,snippet,contentDetails,status");
                LiveBroadcast updateResponse = await updateRequest.ExecuteAsync().ConfigureAwait(false);

                // As in InsertLiveBroadcastAsync, the category and tags go onto the broadcast's video.
                if (propertiesToUpdate.Category != null || propertiesToUpdate.Tags != null)
                {
                    // Uses the id from the update response, and passes Tags as given with no
                    // splitting, unlike the insert path.
                    SetInsertedLiveBroadcastProperties(updateResponse, new VideoProperties() { CategoryId = propertiesToUpdate.Category, Tags = propertiesToUpdate.Tags });
                }

                return updateResponse;
            }).ConfigureAwait(false);
        }

        public LiveBroadcast BindLiveBroadcast(string id, string streamId)
        {
            return RunTaskSynchronously(() => BindLiveBroadcastAsync(id, streamId));
        }

        /// <summary>
        /// Attaches the broadcast to the stream whose id is given; the response asks only for id,
        /// contentDetails and status, so its snippet is not filled.
        /// </summary>
        public async Task<LiveBroadcast> BindLiveBroadcastAsync(string id, string streamId)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcast>(async () =>
            {
                if (!Authorized)
                    return null;

                LiveBroadcastsResource.BindRequest request = CreateYouTubeService().LiveBroadcasts.Bind(id, "id,contentDetails,status");
                request.StreamId = streamId;

                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public LiveBroadcast UnbindLiveBroadcast(string id)
        {
            return RunTaskSynchronously(() => UnbindLiveBroadcastAsync(id));
        }

        /// <summary>
        /// Reuses the bind request with StreamId left null, so no stream is sent for the broadcast.
        /// </summary>
        public async Task<LiveBroadcast> UnbindLiveBroadcastAsync(string id)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcast>(async () =>
            {
                if (!Authorized)
                    return null;

                LiveBroadcastsResource.BindRequest request = CreateYouTubeService().LiveBroadcasts.Bind(id, "id,contentDetails,status");
                request.StreamId = null;

                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public LiveBroadcast TransitionLiveBroadcast(string id, LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum broadcastStatus)
        {
            return RunTaskSynchronously(() => TransitionLiveBroadcastAsync(id, broadcastStatus));
        }

        /// <summary>
        /// The transition request takes the target status first, then the broadcast id and the part
        /// string.
        /// </summary>
        public async Task<LiveBroadcast> TransitionLiveBroadcastAsync(string id, LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum broadcastStatus)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveBroadcast>(async () =>
            {
                if (!Authorized)
                    return null;

                LiveBroadcastsResource.TransitionRequest request = CreateYouTubeService().LiveBroadcasts.Transition(broadcastStatus, id, "id,snippet,contentDetails,status");
                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public bool DeleteLiveBroadcast(string id)
        {
            return RunTaskSynchronously(() => DeleteLiveBroadcastAsync(id));
        }

        /// <summary>
        /// Returns true once the delete request completes, and false without a call when not
        /// authorized.
        /// </summary>
        public async Task<bool> DeleteLiveBroadcastAsync(string id)
        {
            return await ExecuteWithExceptionHandlingAsync<bool>(async () =>
            {
                if (!Authorized)
                    return false;

                LiveBroadcastsResource.DeleteRequest deleteRequest = CreateYouTubeService().LiveBroadcasts.Delete(id);
                await deleteRequest.ExecuteAsync().ConfigureAwait(false);
                return true;
            }).ConfigureAwait(false);
        }

        public ulong? GetConcurrentViewers(string id)
        {
            return RunTaskSynchronously(() => GetConcurrentViewersAsync(id));
        }

        /// <summary>
        /// Reads only the liveStreamingDetails part of the video that shares the broadcast id.
        /// </summary>
        public async Task<ulong?> GetConcurrentViewersAsync(string id)
        {
            return await ExecuteWithExceptionHandlingAsync<ulong?>(async () =>
            {
                if (!Authorized)
                    return null;

                VideosResource.ListRequest list = CreateYouTubeService().Videos.List("liveStreamingDetails");
                list.Id = id;
                // One result is enough, since a single id is asked for.
                list.MaxResults = 1;
                VideoListResponse listResponse = await list.ExecuteAsync().ConfigureAwait(false);

                // Takes the first item's concurrent viewer count, which is itself nullable in the
                // response.
                return listResponse.Items[0].LiveStreamingDetails.ConcurrentViewers;
            }).ConfigureAwait(false);
        }

        #endregion

        #region LiveStreams

        /// <summary>
        /// Obsolete single-page listing of streams by a comma-separated id string, with paging left
        /// to the caller through pageToken.
        /// </summary>
        [Obsolete]
        public LiveStreamListResponse ListLiveStreams(string id, uint? maxResults = null, string pageToken = null)
        {
            return ListLiveStreamsCore(id, null, maxResults, pageToken);
        }

        /// <summary>
        /// Same single-page listing of streams, filtered by the mine flag.
        /// </summary>
        [Obsolete]
        public LiveStreamListResponse ListLiveStreams(bool mine, uint? maxResults = null, string pageToken = null)
        {
            return ListLiveStreamsCore(null, mine, maxResults, pageToken);
        }

        [Obsolete]
        private LiveStreamListResponse ListLiveStreamsCore(string id, bool? mine, uint? maxResults, string pageToken)
        {
            return RunTaskSynchronously(() => ListLiveStreamsCoreAsync(id, mine, maxResults, pageToken));
        }

        /// <summary>
        /// Mirrors the broadcast listing: only supplied filters are set, and the id filter only
        /// when non-null.
        /// </summary>
        [Obsolete]
        private async Task<LiveStreamListResponse> ListLiveStreamsCoreAsync(string id, bool? mine, uint? maxResults, string pageToken)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveStreamListResponse>(async () =>
            {
                if (!Authorized)
                    return null;

                // The stream part string asks for id, snippet, cdn and status.
                LiveStreamsResource.ListRequest request = CreateYouTubeService().LiveStreams.List("id,snippet,cdn,status");
                request.Mine = mine;
                request.MaxResults = maxResults;
                request.PageToken = pageToken;
                if (id != null)
                    request.Id = id;

                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// A null or empty id sequence sends no id filter.
        /// </summary>
        public IEnumerable<LiveStream> GetLiveStreams(IEnumerable<string> streamIds)
        {
            return GetLiveStreams(streamIds, null);
        }

        public IEnumerable<LiveStream> GetOwnedLiveStreams()
        {
            return GetLiveStreams(null, true);
        }

        /// <summary>
        /// Stream counterpart of the broadcast list helper: joins ids with commas and returns the
        /// items through the paging helper.
        /// </summary>
        private IEnumerable<LiveStream> GetLiveStreams(IEnumerable<string> streamIds, bool? mine)
        {
            return ExecuteWithExceptionHandling<IEnumerable<LiveStream>>(() =>
            {
                if (!Authorized)
                    return null;

                var request = new LiveStreamsResource.ListRequest(new YouTubeService(GetInitializer()), "id,snippet,cdn,status")
                {
                    Mine = mine
                };
                if (streamIds != null && streamIds.Any())
                    request.Id = string.Join(",", streamIds);

                return GetAllItemsEnumerableFromPagedListRequest<LiveStream>(request);
            });
        }

        public LiveStream InsertLiveStream(string title, string description, LiveStreamCdnResolution resolution, LiveStreamCdnFrameRate frameRate, string ingestionType = "rtmp")
        {
            return RunTaskSynchronously(() => InsertLiveStreamAsync(title, description, resolution, frameRate, ingestionType));
        }

        /// <summary>
        /// Passes the CDN settings as a delegate so they are built only after the authorization
        /// check in the shared insert core.
        /// </summary>
        public async Task<LiveStream> InsertLiveStreamAsync(string title, string description, LiveStreamCdnResolution resolution, LiveStreamCdnFrameRate frameRate, string ingestionType = "rtmp")
        {
            return await InsertLiveStreamAsyncInternal(title, description, () => CreateCdnSettings(resolution, frameRate, ingestionType)).ConfigureAwait(false);
        }

        [Obsolete]
        public LiveStream InsertLiveStream(string title, string description, LiveStreamCdnFormat format, string ingestionType = "rtmp")
        {
            return RunTaskSynchronously(() => InsertLiveStreamAsync(title, description, format, ingestionType));
        }

        /// <summary>
        /// Legacy path: CreateCdnSettings(format) builds the base settings, then the four-argument
        /// overload applies only the ingestion type on top, since resolution and frame rate are
        /// null.
        /// </summary>
        [Obsolete]
        public async Task<LiveStream> InsertLiveStreamAsync(string title, string description, LiveStreamCdnFormat format, string ingestionType = "rtmp")
        {
            return await InsertLiveStreamAsyncInternal(title, description, () => CreateCdnSettings(null, null, ingestionType, CreateCdnSettings(format))).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared insert core for both CDN styles: the new stream carries only a snippet and the
        /// CDN settings from the delegate.
        /// </summary>
        private async Task<LiveStream> InsertLiveStreamAsyncInternal(string title, string description, Func<CdnSettings> createCdnSettingsFunc)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveStream>(async () =>
            {
                if (!Authorized)
                    return null;

                LiveStream newLiveStream = new LiveStream()
                {
                    Snippet = new LiveStreamSnippet() { Title = title, Description = description },
                    Cdn = createCdnSettingsFunc()
                };

                LiveStreamsResource.InsertRequest request = CreateYouTubeService().LiveStreams.Insert(newLiveStream, "id,snippet,cdn,status");
                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public LiveStream UpdateLiveStream(LiveStream liveStream, string title, string description, LiveStreamCdnResolution resolution, LiveStreamCdnFrameRate frameRate, string ingestionType = "rtmp", bool useOldApi = false)
        {
            return RunTaskSynchronously(() => UpdateLiveStreamAsync(liveStream, title, description, resolution, frameRate, ingestionType, false));
        }

        /// <summary>
        /// The useOldApi argument is accepted but not passed on; both CDN styles go through the
        /// same internal update.
        /// </summary>
        public async Task<LiveStream> UpdateLiveStreamAsync(LiveStream liveStream, string title, string description, LiveStreamCdnResolution resolution, LiveStreamCdnFrameRate frameRate, string ingestionType = "rtmp", bool useOldApi = false)
        {
            return await UpdateLiveStreamAsyncInternal(liveStream, title, description, () => CreateCdnSettings(resolution, frameRate, ingestionType)).ConfigureAwait(false);
        }

        [Obsolete]
        public LiveStream UpdateLiveStream(LiveStream liveStream, string title, string description, LiveStreamCdnFormat format, string ingestionType = "rtmp", bool useOldApi = false)
        {
            return RunTaskSynchronously(() => UpdateLiveStreamAsync(liveStream, title, description, format, ingestionType, false));
        }

        [Obsolete]
        public async Task<LiveStream> UpdateLiveStreamAsync(LiveStream liveStream, string title, string description, LiveStreamCdnFormat format, string ingestionType = "rtmp", bool useOldApi = false)
        {
            return await UpdateLiveStreamAsyncInternal(liveStream, title, description, () => CreateCdnSettings(null, null, ingestionType, CreateCdnSettings(format))).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a fresh stream that keeps only the id of the given one, so snippet and cdn are
        /// replaced as a whole: a null title or description is sent as null, not kept from the old
        /// stream.
        /// </summary>
        private async Task<LiveStream> UpdateLiveStreamAsyncInternal(LiveStream liveStream, string title, string description, Func<CdnSettings> createCdnSettingsFunc)
        {
            return await ExecuteWithExceptionHandlingAsync<LiveStream>(async () =>
            {
                if (!Authorized)
                    return null;

                LiveStream newLiveStream = new LiveStream()
                {
                    Id = liveStream.Id,
                    Snippet = new LiveStreamSnippet() { Title = title, Description = description },
                    Cdn = createCdnSettingsFunc()
                };

                LiveStreamsResource.UpdateRequest request = CreateYouTubeService().LiveStreams.Update(newLiveStream, "id,snippet,cdn,status");
                return await request.ExecuteAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies each non-null argument onto either the supplied settings or a new object, and
        /// returns that same object.
        /// </summary>
        private static CdnSettings CreateCdnSettings(LiveStreamCdnResolution? resolution, LiveStreamCdnFrameRate? frameRate, string ingestionType, CdnSettings oldSettings = null)
        {
            // With oldSettings given, that object is changed and returned, not a copy of it.
            CdnSettings cdnSettings = oldSettings ?? new CdnSettings();

            // Example: ingestionType "rtmp" with a resolution and frame rate sets all three
            // fields; a null ingestionType keeps whatever value the base settings had.
            if (ingestionType != null)
                cdnSettings.IngestionType = ingestionType;
            if (resolution != null)
                cdnSettings.Resolution = ToStringParameter(resolution.Value);
            if (frameRate != null)
                cdnSettings.FrameRate = ToStringParameter(frameRate.Value);

            return cdnSettings;
        }

        #endregion
    }
}
