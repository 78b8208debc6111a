/*
 * Bundles a caller-defined context of type T with the three callbacks for a file save, one each
 * for completion, abort and error, so they travel together as one object. All four values are set
 * only in the constructor and cannot change afterwards. None of them is checked, so the context or
 * any callback may be null and whoever invokes them must allow for that.
 */
namespace Autodesk.Social.Services.Files.Internals
{
    public class SaveFileCallbackInfo<T>
    {
        #region Ctor
        public SaveFileCallbackInfo(T callbackContext,
            SaveFileSuccessCallback<T> uploadCompleteCallback,
            SaveFileAbortedCallback<T> abortCallback,
            SaveFileErrorCallback<T> errorCallback)
        {
            this.CallbackContext = callbackContext;
            this.UploadCompleteCallback = uploadCompleteCallback;
            this.AbortCallback = abortCallback;
            this.ErrorCallback = errorCallback;
        } 
        #endregion
        #region Properties
        /// <summary>
        /// Gets the context that will be passed to the callback
        /// </summary>
        public T CallbackContext { get; private set; }
        /// <summary>
        /// Gets the callback to call when file saving has completed
        /// </summary>
        public SaveFileSuccessCallback<T> UploadCompleteCallback { get; private set; }
        /// <summary>
        /// Gets the callback to call when file saving has been aborted
        /// </summary>
        public SaveFileAbortedCallback<T> AbortCallback { get; private set; }
        /// <summary>
        /// Gets the callback to call when file saving has encountered an error
        /// </summary>
        public SaveFileErrorCallback<T> ErrorCallback { get; private set; }
        #endregion
    }
}
