/*
 * Outcome of an upload and the data sent back when it ends.
 */
using System;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    /// <summary>
    /// Success is 0, Error is 1 and Aborted is 2 by declaration order; they parallel the success,
    /// error and aborted callback delegates.
    /// </summary>
    public enum UploadFinishResult { Success, Error, Aborted }

    public partial class UploadServiceCallbackData
    {
        /// <summary>
        /// Carries the outcome together with the file's size, owner ids, upload id, creation time
        /// and attributes.
        /// </summary>
        public UploadFinishResult Result { get; set; }
        public long Size { get; set; }
        public string ApplicationId { get; set; }
        public string ScopingId { get; set; }
        public string UploadId { get; set; }
        public System.DateTime CreationTime { get; set;}
        public System.Collections.Generic.IDictionary<string, object> Attributes { get; set; }
    }
}
