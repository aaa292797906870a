using System;
using Google.Apis.Upload;

namespace GoogleServicesAPI.YouTube
{
    /// <summary>
    /// Represents an individual upload on YouTube and contains information about the progress of the upload.
    /// </summary>
    public interface IUploadInstance : IDisposable
    {
        /// <summary>
        /// Cancels the current upload.
        /// </summary>
        /// <returns>Returns a string indicating the status of the upload.</returns>
        string CancelUpload();

        /// <summary>
        /// The path of the file, or null if it's a direct video upload.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// The number of bytes sent so far.
        /// </summary>
        long BytesSent { get; }

        /// <summary>
        /// The length of the content being uploaded.
        /// </summary>
        long ContentLength { get; }

        /// <summary>
        /// The upload's status.
        /// </summary>
        UploadStatus UploadStatus { get; }

        /// <summary>
        /// The exception that occurred during a failed upload.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Indicates whether or not the upload instance has been disposed.
        /// </summary>
        bool Disposed { get; }
    }
}
