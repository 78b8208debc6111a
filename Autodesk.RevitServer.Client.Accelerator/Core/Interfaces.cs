using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// An interface for the cache manager.
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        /// <summary>
        /// The target node to which the local cache is associated.
        /// </summary>
        string TargetNode { get; }

        /// <summary>
        /// The root of the local cache
        /// </summary>
        string RootCachePath { get; }

        /// <summary>
        /// The disk cache limit in MB
        /// </summary>
        int DiskCacheLimitMB { get; }

        /// <summary>
        /// The percentage to delete the cache during the trim
        /// </summary>
        int TrimPercentage { get; }

        /// <summary>
        /// The frequency to do a trim
        /// </summary>
        int TrimFrequencySec { get; }

        /// <summary>
        /// The cache expiration time after a cache hit
        /// </summary>
        int ExpireTimeAfterHitMin { get; }

        /// <summary>
        /// The session queue depth
        /// </summary>
        int QueueDepth { get; }

        /// <summary>
        /// The TTL of an item inside a session queue
        /// </summary>
        int CacheItemTTLHours { get; }

        /// <summary>
        /// The number of revisions to fetch after the latest episode
        /// </summary>
        int RevisionFetchLimit { get; }

        /// <summary>
        /// The frequency to poll for new revisions
        /// </summary>
        int PollFrequencySec { get; }

        /// <summary>
        /// Whether to show Accelerator icon in System tray.
        /// </summary>
        bool ShowSystemTray { get; }

        /// <summary>
        /// Initializes the cache directory.
        /// </summary>
        /// <param name="rootCachePath">the path of the cache directory</param>
        void Init(string rootCachePath);

        /// <summary>
        /// Adds a stream into cache. if the cache already contains a stream the new stream will be discarded
        /// </summary>
        /// <param name="cachePathKey">cache path key</param>
        /// <param name="stream">the stream </param>
        /// <returns>the file path of the cached stream.</returns>
        string Add(string cachePathKey, Stream stream);

        /// <summary>
        /// Copies a existing file in cache.
        /// </summary>
        /// <param name="cachePathKey">cache path key</param>
        /// <param name="existingFile">the path of the existing file</param>
        /// <param name="removeExisting">remove existing file after copy is done if set true; otherwise, leave the old file alone.</param>
        /// <returns>the cache file path.</returns>
        string CopyExisting(string cachePathKey, string existingFile, bool removeExisting = true);

        /// <summary>
        /// Gets the cached stream corresponding to the given cache path key.
        /// </summary>
        /// <param name="cachePathKey">The cache path key</param>         
        /// <returns>the cached stream. Null if key does not exist in cache.</returns>
        Stream Get(string cachePathKey);

        /// <summary>
        /// Remove the cached stream corresponding to the given cache path key.
        /// </summary>
        /// <param name="cachePathKey">The cache path key</param>         
        /// <returns>the file path of the removed cached stream. Null if key does not exist in cache.</returns>
        string Remove(string cachePathKey);

        /// <summary>
        /// Check if the cache contains a specified key.
        /// </summary>
        /// <param name="cachePathKey">The cache path key</param>         
        /// <returns>True if the cache contains the specified key. False otherwise.</returns>
        bool Contains(string cachePathKey);

        /// <summary>
        /// Triggers a trim of the old cache items.
        /// </summary>
        /// <param name="percent">The percentage of the old cache items to remove.</param>
        /// <param name="capacity">The maximum allowed capacity in Bytes.</param>
        /// <returns>True if the trim is successful; false if timed out.</returns>
        bool Trim(int percent, long capacity);

        /// <summary>
        /// Creates a cache path key based on the model guid, episode guid and resource name.
        /// </summary>
        /// <param name="model">model guid.</param>
        /// <param name="episode">episode guid.</param>
        /// <param name="resource">resource name</param> 
        string CreateCachePathKey(string model, string episode, string resource);
    }

    /// <summary>
    /// An interface for the cache worker.
    /// </summary>
    public interface ICacheWorker
    {
        /// <summary>
        /// Creates a breadcrumb that holds a queue of cache entries.
        /// </summary>     
        /// <returns>The breadcrumb A queue of cache entries as breadcrumb.</returns>
        Queue<ActivityInfo> CreateBreadcrumb();
    }

    /// <summary>
    /// An interface for IOndemandFetcher.
    /// </summary>
    public interface IOndemandFetcher
    {
        /// <summary>
        /// Project Guid.
        /// </summary>
        string ProjectGuid { get; }

        /// <summary>
        /// Model Guid.
        /// </summary>
        string ModelGuid { get; }

        /// <summary>
        /// Major Version.
        /// </summary>
        string MajorVersion { get; }

        /// <summary>
        /// Minor Version.
        /// </summary>
        string MinorVersion { get; }

        /// <summary>
        /// Episode Guid.
        /// </summary>
        string EpisodeGuid { get; }

        /// <summary>
        /// Client Model Guid.
        /// </summary>
        string ClientModelGuid { get; }

        /// <summary>
        /// Read Option.
        /// </summary>
        string ReadOption { get; }

        /// <summary>
        /// called when this stream is downloaded by revit sync (FROM CENTRAL)
        /// </summary>
        /// <param name="stream">name of resource</param>
        void AddStreamDownloadedByRevit(string stream);

        /// <summary>
        /// Test whether converged with ondemand sync
        /// </summary>
        bool HasConvergedWithRevitSync();

        /// <summary>
        /// To open a stream to read data. Interface will not take ownership of stream.
        /// </summary>
        /// <returns>An out-of-sync resource map.</returns>
        ModelDataResourceMap BeginReadData();

        /// <summary>
        /// Reads the stream and serialized the data to the client model.
        /// </summary>
        /// <param name="resourceList">The resource list as a collection of KVP. Key is the resource locator and value is its meta data.</param>
        /// <param name="cacheMetadata">The cache metadata.</param>
        /// <param name="episodeGuid">The episode guid for the stream data being serialized.</param> 
        void ReadData(ICollection<KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>> resourceList,
            CacheModelMetadata cacheMetadata,
            Revit.RS.Common.ClientServer.DataContract.Model.EpisodeGuid episodeGuid);

        /// <summary>
        /// To close the stream.
        /// </summary>
        void EndReadData();
    }

    /// <summary>
    /// An interface for Pac Auth.
    /// </summary>
    public interface IPacAuth
    {
        /// <summary>
        /// Both PacUtils builders call this with requestType 1 on the freshly created action,
        /// before asking ProxyProvider for the proxy. The header therefore sits on the action the
        /// proxy is built from.
        /// </summary>
        void UpdateOAuthHeader(IClientAction action, int requestType);

        /// <summary>
        /// Returns only a yes or no. Callers decide for themselves what to do when the login is not
        /// valid.
        /// </summary>
        bool IsValidLogin();
    }

    /// <summary>
    /// An interface for a Pac strategy
    /// </summary>
    public interface IPacStrategy : System.IObserver<ActivityInfo>, IDisposable
    {
        /// <summary>
        /// Triggers to execute a strategy.
        /// </summary>
        void Execute();

        /// <summary>
        /// Pauses the strategy.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes the strategy from paused.
        /// </summary>
        void Resume();
    }

    /// <summary>
    /// An interface for a timer.
    /// </summary>
    public interface IPacTimer : IDisposable
    {
        /// <summary>
        /// Starts the timer.
        /// </summary>    
        void StartTimer();

        /// <summary>
        /// Handles the Elapsed event of the Timer control.
        /// </summary>
        void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e);
    }

    /// <summary>
    /// Status Code for Pac.
    /// </summary>
    public enum PacStatusCode
    {
        /// <summary>
        /// OK.
        /// </summary>
        OK = 0,
        /// <summary>
        /// Cache-fetch succeeded.
        /// </summary>
        FETCH_SUCCESS = 100,
        /// <summary>
        /// Cache-fetch failed.
        /// </summary>
        FETCH_FAILURE = 200,
        /// <summary>
        /// Argument passed is invalid.
        /// </summary>
        INVALID_ARGUMENT = 300,
        /// <summary>
        /// Service error.
        /// </summary>
        SERVICE_ERROR = 400
    }
}
