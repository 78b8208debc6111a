/*
 * Defines the three callback shapes for a file save outcome and the sender that reports an upload
 * result.
 */
using System;
using Autodesk.Social.Services.Files.ServiceContracts;

namespace Autodesk.Social.Services.Files.Internals
{
    public delegate void SaveFileSuccessCallback<T>(T callbackContext);
    /// <summary>
    /// The only callback that also receives the exception.
    /// </summary>
    public delegate void SaveFileErrorCallback<T>(T callbackContext, Exception e);
    public delegate void SaveFileAbortedCallback<T>(T callbackContext);

    public partial interface IUploadCallbackSender
    {
        /// <summary>
        /// Reports one UploadFinishResult for the given upload context.
        /// </summary>
        void MakeCallback(SaveFileCallbackContext context, UploadFinishResult result);
    }
}
