using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Names used to look up values shared across storage providers.
    /// </summary>
    public static class HashingConstants
    {
        /// <summary>
        /// This is a lookup key name. It is not the name of an algorithm.
        /// </summary>
        public const string S3HashingAlgorithm = "S3HashingAlgorithm";
    }

    /// <summary>
    /// IDataStorage interface definition.
    /// </summary>
    public interface IDataStorage
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// try to query the configuration value in the current IDataStorage 
        /// </summary>
        /// <param name="tag">the tag of the configuration</param>
        /// <param name="value">the value string of the object. You can cast to corresponding object type. Reference to the constants in DataStorageUtil</param>
        /// <returns>true if the string value represents any valid value; false otherwise.</returns>
        bool TryGetConfigurationValue(string tag, out object value);

        ///<summary>Create the storage key per project id, model id and data key</summary>
        ///<returns>string representing the storage key.</returns>
        ///<param name="projectId">The Project Id.</param>
        ///<param name="modelId">The Model Id.</param>
        ///<param name="key">The type of the data.</param>
        string CreateKey(Guid projectId, Guid modelId, string key);

        ///<summary>Create data location path per project and model ids</summary>
        ///<returns>string representing data location path.</returns>
        ///<param name="projectId">The Project Id.</param>
        ///<param name="modelId">The Model Id.</param>
        string CreatePath(Guid projectId, Guid modelId);

        /// <summary>
        /// Start fetching from Storage, work with <para>GetModelDataRequest</para> request object to
        /// download all the raw data related to the study and save the file in a temporary location.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>        
        /// <param name="filePath">Temporary path to save the file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task GetFileAsync(IGetModelDataRequest request, string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start fetching from Storage, work with <para>GetPublishModelDataRequest</para> request object to
        /// download all the raw data published in RFA file and save the file in a temporary location.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>        
        /// <param name="filePath">Temporary path to save the file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task GetFileAsync(IGetPublishModelDataRequest request, string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start fetching multiple files from Storage, work with <para>GetMultipleModelDataToFilesRequest</para> request object to
        /// download all the raw data related to the study and save the file in a temporary location.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task GetMultipleFilesAysnc(IGetMultipleModelDataToFilesRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start fetching from Storage, work with <para>GetDataRequest</para> request object to
        /// download all the raw data related to the study and save the file in a temporary location.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>
        /// <param name="filePath">Temporary path to save the file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task GetFileAsync(IGetDataRequest request, string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the size of the raw data 
        /// </summary>
        /// <param name="request">Request to fetch the file size.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        /// <returns>the size of the file in byte.</returns>
        Task<long> GetFileSizeAsync(IGetPublishModelDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the size of the raw data 
        /// </summary>
        /// <param name="request">Request to fetch the file size.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        /// <returns>the size of the file in byte.</returns>
        Task<long> GetFileSizeAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start fetching from Storage, work with <para>GetModelDataRequest</para> request object to
        /// download all the raw data related to the study and save the file in a stream.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task<System.IO.Stream> GetStreamAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start fetching from Storage, work with <para>GetDataRequest</para> request object to
        /// download all the raw data related to the study and save the file in a stream.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task<System.IO.Stream> GetStreamAsync(IGetDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get the message result work with <para>GetMessageResultRequest</para> request object to
        /// download the message json and save the file in json string.
        /// </summary>
        /// <param name="request">Request to fetch all the raw data.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task<string> GetMessageResultAsync(IGetMessageResultRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start uploading to Storage, work with <para>PutModelDataRequest</para> request object and
        /// upload all the raw data from a temp file.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>
        /// <param name="filePath">Path of the temp file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutFileAsync(IPutModelDataRequest request, string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start uploading to Storage, work with <para>PutPublishModelDataRequest</para> request object and
        /// upload all the raw data from a temp file.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>
        /// <param name="filePath">Path of the temp file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutFileAsync(IPutPublishModelDataRequest request, string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start uploading to Storage, work with <para>GetDataRequest</para> request object and
        /// upload all the raw data from a temp file.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>
        /// <param name="filePath">Path of the temp file</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutFileAsync(IPutDataRequest request, string filePath, CancellationToken cancellationToken = default);


        /// <summary>
        /// Start uploading to Storage, work with <para>PutModelDataRequest</para> request object and
        /// upload all the raw data from a stream data.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>        
        /// <param name="stream">Stream of the data</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutStreamAsync(IPutModelDataRequest request, Stream stream, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start uploading to Storage, work with <para>GetDataRequest</para> request object and
        /// upload all the raw data from a stream data.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>
        /// <param name="stream">Stream of the data</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutStreamAsync(IPutDataRequest request, Stream stream, CancellationToken cancellationToken = default);

        /// <summary>
        /// Start uploading to Storage, work with <para>PutMessageResultRequest</para> request object and
        /// upload all the raw data from a temp file.
        /// </summary>
        /// <param name="request">Request to upload all the raw data.</param>
        /// <param name="cancellationToken">Cancellation token used to cancel the task.</param>
        Task PutMessageResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete the stream
        /// </summary>
        Task DeleteStreamAsync(IDeleteModelDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete the Data
        /// </summary>
        Task DeleteStreamAsync(IDeleteDataRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// this method returns the list of supported scheme
        /// </summary>
        string[] SupportedSchemes { get; }
    }
}
