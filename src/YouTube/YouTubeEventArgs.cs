using System;
using System.Linq;
using Google.Apis.YouTube.v3.Data;

namespace GoogleServicesAPI.YouTube
{
    /// <summary>
    /// Represents a set of properties for new YouTube live broadcasts
    /// </summary>
    public struct LiveBroadcastProperties
    {
        /// <summary>
        /// The broadcast's title
        /// </summary>
        public string Title;

        /// <summary>
        /// The broadcast's description
        /// </summary>
        public string Description;

        /// <summary>
        /// Optional: the date and time for the scheduled start time for the broadcast. This time represents the beginning of the broadcast's event window, in this case, the time that the broadcast is scheduled to begin.
        /// </summary>
        public DateTime? StartTime;

        /// <summary>
        /// Optional: the date and time for the scheduled end time for the broadcast. This time represents the end of the broadcast's event window, in this case, the time that the broadcast is scheduled to end.
        /// </summary>
        public DateTime? EndTime;

        /// <summary>
        /// The broadcast's privacy status (how the broadcast can be viewed).
        /// </summary>
        public YouTubeClient.YouTubeVideoPrivacy? PrivacyStatus;

        /// <summary>
        /// The YouTube-specific category ID to use for the broadcast.
        /// Note: If you're not sure which ID to use, use the YouTubeClient.GetCategoryNames() method;
        /// the keys it returns are the IDs that you need.
        /// </summary>
        public string Category;

        /// <summary>
        /// The broadcast's tags, which reference the content of the video.
        /// </summary>
        public string[] Tags;

        /// <summary>
        /// Explicitly enables or disables the monitor stream. This monitor stream allows broadcasters
        /// to test their streaming software and setup while the monitor stream is "live" but before the broadcast
        /// event actually begins.
        /// </summary>
        public bool? EnableMonitorStream;

        /// <summary>
        /// If you configure the monitor stream, then you can use this parameter to specify the length
        /// of the broadcast delay. The default value is 0. The maximum supported value is 300,000.
        /// </summary>
        public long? BroadcastStreamDelayMs;

        /// <summary>
        /// Explicitly enables or disables DVR controls for the broadcast.
        /// </summary>
        public bool? EnableDvr;

        /// <summary>
        /// Explicitly enables low latency for the broadcast. Low latency is typically used for interactive gaming to reduce lag time.
        /// </summary>
        public bool? EnableLowLatency;

        /// <summary>
        /// Indicates whether or not to record the broadcast from when the broadcast starts to when the broadcast ends.
        /// </summary>
        public bool? RecordFromStart;

        /// <summary>
        /// Indicates whether or not to enable content encryption for the broadcast.
        /// </summary>
        public bool? EnableContentEncryption;

        /// <summary>
        /// Indicates whether or not to allow embedding for the broadcast.
        /// </summary>
        public bool? EnableEmbed;

        /// <summary>
        /// Indicates whether or not to start the broadcast with a custom slate when the hardware/software
        /// encoder starts to stream video.
        /// </summary>
        public bool? StartWithSlate;
    }

    /// <summary>
    /// Represents a set of properties for new YouTube video uploads.
    /// </summary>
    public struct UploadVideoOptions
    {
        /// <summary>
        /// Enables or disables automatic level adjustments.
        /// </summary>
        public bool? AutoLevels;

        /// <summary>
        /// Indicates whether or not to notify subscribers on upload.
        /// </summary>
        public bool? NotifySubscribers;

        /// <summary>
        /// Indicated whether or not to stabilize the video on upload.
        /// </summary>
        public bool? Stabilize;

        /// <summary>
        /// The maximum size of each uploaded chunk, in bytes.
        /// </summary>
        public int? MaxChunkSize;

        /// <summary>
        /// The least number of chunks that the upload is split into.
        /// </summary>
        public int? MinChunkCount;
    }

    /// <summary>
    /// Represents a set of properties for existing YouTube video uploads.
    /// </summary>
    public struct VideoProperties
    {
        /// <summary>
        /// The video's title
        /// </summary>
        public string Title;

        /// <summary>
        /// The video's description
        /// </summary>
        public string Description;

        /// <summary>
        /// The video's tags, which reference the video's content.
        /// </summary>
        public string[] Tags;

        /// <summary>
        /// The YouTube-specific category ID to use for the video.
        /// Note: If you're not sure which ID to use, use the YouTubeClient.GetCategoryNames() method;
        /// the keys it returns are the IDs that you need.
        /// </summary>
        public string CategoryId;

        /// <summary>
        /// Determines whether or not the YouTube player can be embedded into an external website.
        /// </summary>
        public bool? Embeddable;

        /// <summary>
        /// The video's license.
        /// </summary>
        public YouTubeClient.YouTubeVideoLicense? License;

        /// <summary>
        /// Indicates whether or not to publish the video's statistics.
        /// </summary>
        public bool? PublicStatsViewable;

        /// <summary>
        /// The date and time that the video should be published to YouTube.
        /// Note: The 'Privacy' property MUST be set to "Private" for this time to take effect.
        /// </summary>
        public DateTime? PublishAt;

        /// <summary>
        /// The privacy status (how it can be viewed) for the video.
        /// </summary>
        public YouTubeClient.YouTubeVideoPrivacy? Privacy;

        /// <summary>
        /// The location description for the video.
        /// </summary>
        public string LocationDescription;

        /// <summary>
        /// The video's latitude.
        /// </summary>
        public double? Latitude;

        /// <summary>
        /// The video's longitude
        /// </summary>
        public double? Longitude;

        /// <summary>
        /// The date that the video was recorded.
        /// </summary>
        public DateTime? RecordingDate;
    }

    /// <summary>
    /// Represents the method that handles the YouTubeClient.OnVideoUploadCompleted event.
    /// </summary>
    /// <param name="sender">The YouTubeClient that ran the upload.</param>
    /// <param name="e">The upload and the uploaded video.</param>
    public delegate void VideoUploadCompletedEventHandler(object sender, VideoUploadCompletedEventArgs e);

    /// <summary>
    /// Provides data for the YouTubeClient.OnVideoUploadCompleted event.
    /// </summary>
    public class VideoUploadCompletedEventArgs : EventArgs
    {
        public VideoUploadCompletedEventArgs(IUploadInstance uploadInstance, Video video)
        {
            UploadInstance = uploadInstance;
            Video = video;
        }

        /// <summary>
        /// The upload that ended.
        /// </summary>
        public IUploadInstance UploadInstance { get; private set; }

        /// <summary>
        /// The uploaded video, or null if the upload did not complete.
        /// </summary>
        public Video Video { get; private set; }
    }
}
