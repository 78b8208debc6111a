using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Logging;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Utils;
using Autodesk.RevitServer.Storage;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
  /// <summary>
  /// This cache manager controls storage, retrieval, and disposal of cached file entries.
  /// </summary>
  public class PacCacheManager : ICacheManager, IDisposable
  {
    #region Fields

    /// <summary>Node to use as the root of cache path.</summary>
    private string targetNode = string.Empty;

    /// <summary>Local path for all Revit PAC cache files.</summary>
    private string rootCachePath = string.Empty;

    /// <summary>Lowest limit size value for disk cache limit.</summary>
    private static readonly int MIN_DISK_CACHE_LIMIT_MB = 500;

    /// <summary>Lowest limit size value for seconds in cache trim period span.</summary>
    private static readonly int MIN_TRIM_PERIOD_SECONDS = 60;

    /// <summary>Lowest limit size value for trim reduction percentage.</summary>
    private static readonly int MIN_TRIM_PERCENTAGE = 10;

    /// <summary>Lowest limit size value for minutes in item expire time after hit span.</summary>
    private static readonly int MIN_EXPIRE_TIME_AFTER_HIT_MIN = 1;

    /// <summary>Lowest value for concurrent download offline cache requests.</summary>
    private static readonly int MIN_QUEUE_DEPTH = 1;

    /// <summary>Lowest limit size value for hours in cache item time to live span.</summary>
    private static readonly int MIN_CACHE_ITEM_TTL_HOURS = 24;

    /// <summary>Lowest limit size value for revision fetch limit.</summary>
    private static readonly int MIN_REVISION_FETCH_LIMIT = 128;

    /// <summary>Lowest limit size value for model scheduler poll frequency.</summary>
    private static readonly int MIN_POLL_FREQUENCY_SEC = 60;

    /// <summary>Default value for disk cache limit.</summary>
    private static readonly int DEFAULT_DISK_CACHE_LIMIT_MB = 5120;

    /// <summary>Default value for minutes in item expire time after hit span.</summary>
    private static readonly int DEFAULT_EXPIRE_TIME_AFTER_HIT_MIN = 60;

    /// <summary>Default value for trim reduction percentage.</summary>
    private static readonly int DEFAULT_TRIM_PERCENTAGE = 25;

    /// <summary>Default value for seconds in cache trim period span.</summary>
    private static readonly int DEFAULT_TRIM_PERIOD_SECONDS = 900;

    /// <summary>Default value for concurrent download offline cache requests.</summary>
    private static readonly int DEFAULT_QUEUE_DEPTH = 20;

    /// <summary>Default value for hours in cache item time to live span.</summary>
    private static readonly int DEFAULT_CACHE_ITEM_TTL_HOURS = 72;

    /// <summary>Default value for revision fetch limit.</summary>
    private static readonly int DEFAULT_REVISION_FETCH_LIMIT = 256;

    /// <summary>Default value for model scheduler poll frequency.</summary>
    private static readonly int DEFAULT_POLL_FREQUENCY_SEC = 120;

    /// <summary>Default value for whether to show the system tray.</summary>
    private static readonly bool DEFAULT_SHOW_SYSTEM_TRAY = false;

    /// <summary>Highest limit size value for disk cache limit.</summary>
    private static readonly int MAX_DISK_CACHE_LIMIT_MB = 30 * 1024;

    /// <summary>Highest limit size value for seconds in cache trim period span.</summary>
    private static readonly int MAX_TRIM_PERIOD_SECONDS = 60 * 60;

    /// <summary>Highest limit size value for trim reduction percentage.</summary>
    private static readonly int MAX_TRIM_PERCENTAGE = 50;

    /// <summary>Highest limit size value for minutes in item expire time after hit span.</summary>
    private static readonly int MAX_EXPIRE_TIME_AFTER_HIT_MIN = 180;

    /// <summary>Highest value for concurrent download offline cache requests.</summary>
    private static readonly int MAX_QUEUE_DEPTH = 100;

    /// <summary>Highest limit size value for hours in cache item time to live span.</summary>
    private static readonly int MAX_CACHE_ITEM_TTL_HOURS = 24 * 7;

    /// <summary>Highest limit size value for revision fetch limit.</summary>
    private static readonly int MAX_REVISION_FETCH_LIMIT = 256;

    /// <summary>Highest limit size value for model scheduler poll frequency.</summary>
    private static readonly int MAX_POLL_FREQUENCY_SEC = 5 * 60;

    /// <summary> A lock object to ensure singleton thread safety.</summary>
    private static object syncRoot = new object();

    /// <summary> A lock object to manage write access to the cache version index.</summary>
    internal static object versionFileLock = new object();

    /// <summary>
    /// Pac cache instance
    /// </summary>
    private static volatile ICacheManager instance;

    /// <summary>Whether this instance is already disposed.</summary>
    private bool disposed = false;

    /// <summary>Local cache component.</summary>
    private MemoryCache internalCache;

    /// <summary>Periodic cache trim timer.</summary>
    private Timer cacheTrimTimer;

    /// <summary>Value for total new megabytes of disk cache that can be allocated.</summary>
    private int diskCacheLimitMB;

    /// <summary>Percentage value for how much to trim from the cache.</summary>
    private int trimPercentage;

    /// <summary>Period (seconds) to trim the cache.</summary>
    private int trimFrequencySec;

    /// <summary>Period (minutes) before expiring a non-recently accessed cache item.</summary>
    private int expireTimeAfterHitMin;

    /// <summary>Value for concurrent offline downloads.</summary>
    private int queueDepth;

    /// <summary>Period (hours) to expire an unhit item in the cache.</summary>
    private int cacheItemTTLHours;

    /// <summary>Count of most recent revisions model sys tray monitor should fetch.</summary>
    private int revisionFetchLimit;

    /// <summary>Period (seconds) to wait before fetching for new model revisions.</summary>
    private int pollFrequencySec;

    /// <summary>Whether PAC should show the system tray UI.</summary>
    private bool showSystemTray;

    /// <summary>Private lock object for trimming process and cache hit rate log.</summary>
    private object cacheRateLock = new object();

    /// <summary>Start of cache hit rate.</summary>
    private DateTime cacheRateStart = DateTime.UtcNow;

    /// <summary>End of cache hit rate.</summary>
    private DateTime cacheRateEnd;

    /// <summary>Count of hits for cache trimming period.</summary>
    private double cacheHit = 0;

    /// <summary>Count of misses for cache trimming period.</summary>
    private double cacheMiss = 0;

    private Regex verFolderRegex = new Regex("^version[0-9]");

    private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

    #endregion Fields

    #region Properties

    /// <summary>
    /// The target ssodomain scheduling host.
    /// </summary>
    public string TargetNode
    {
      get { return targetNode; }
    }

    /// <summary>
    /// Local file system path of root of Autodesk.RevitServer.Client.Accelerator cache directory.
    /// </summary>
    public string RootCachePath
    {
      get { return rootCachePath; }
    }

    /// <summary>
    /// Local disk quota limit (MB).
    /// </summary>
    /// <value>Cache byte limit</value>
    public int DiskCacheLimitMB
    {
      get { return diskCacheLimitMB; }
    }

    /// <summary>
    /// Percentage value for how much to trim from the cache.
    /// </summary>
    public int TrimPercentage
    {
      get { return trimPercentage; }
    }

    /// <summary>
    /// Period (seconds) to trim the cache.
    /// </summary>
    public int TrimFrequencySec
    {
      get { return trimFrequencySec; }
    }

    /// <summary>
    /// Period (minutes) to expire a non-recently accessed cache item.
    /// </summary>
    public int ExpireTimeAfterHitMin
    {
      get { return expireTimeAfterHitMin; }
    }

    /// <summary>
    /// Concurrency count for offline unSyncFile download operations.
    /// </summary>
    public int QueueDepth
    {
      get { return queueDepth; }
    }

    /// <summary>
    /// Period (hours) to expire an unhit item in the cache.
    /// </summary>
    public int CacheItemTTLHours
    {
      get { return cacheItemTTLHours; }
    }

    /// <summary>
    /// Count of most recent model revisions monitor should fetch.
    /// </summary>
    public int RevisionFetchLimit
    {
      get { return revisionFetchLimit; }
    }

    /// <summary>
    /// Period (seconds) to wait before fetching for new model revisions.
    /// </summary>
    public int PollFrequencySec
    {
      get { return pollFrequencySec; }
    }

    /// <summary>
    /// Whether PAC should show the system tray UI.
    /// </summary>
    public bool ShowSystemTray
    {
      get { return showSystemTray; }
    }

    #endregion Properties

    #region Constructor and Init Method

    /// <summary>
    /// Internal constructor creates the cache with a periodic trim timer.
    /// </summary>
    internal PacCacheManager()
    {
      // Load or default settings.
      try
      {
        // Disable 100 Continue.
        ServicePointManager.Expect100Continue = false;

        // ServicePointManager is process-wide, so the setting above applies to every HTTP request
        // this process makes. TargetNode falls back to a fixed host when the setting is missing,
        // empty or whitespace; the catch block uses the same host.
        if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["TargetNode"]))
        {
          targetNode = "cache-target.example";
        }
        else
        {
          targetNode = ConfigurationManager.AppSettings["TargetNode"];
        }

        // Each setting below is read, then clamped to its MIN/MAX range. For example,
        // DiskCacheLimitMB=100 becomes 500 and 40000 becomes 30720 (30 * 1024). A non-numeric
        // value makes Convert.ToInt32 throw, and the catch then resets every setting to its
        // default, not just the bad one.
        NameValueCollection appSettings = ConfigurationManager.AppSettings;

        // Cache disk usage limit
        diskCacheLimitMB = !string.IsNullOrWhiteSpace(appSettings["DiskCacheLimitMB"]) ?
                            Convert.ToInt32(appSettings["DiskCacheLimitMB"]) : DEFAULT_DISK_CACHE_LIMIT_MB;

        // Bound the value.
        if (diskCacheLimitMB > MAX_DISK_CACHE_LIMIT_MB)
        {
          diskCacheLimitMB = MAX_DISK_CACHE_LIMIT_MB;
        }

        if (diskCacheLimitMB < MIN_DISK_CACHE_LIMIT_MB)
        {
          diskCacheLimitMB = MIN_DISK_CACHE_LIMIT_MB;
        }

        // Trim percentage
        trimPercentage = !string.IsNullOrWhiteSpace(appSettings["TrimPercentage"]) ?
                            Convert.ToInt32(appSettings["TrimPercentage"]) : DEFAULT_TRIM_PERCENTAGE;

        // Bound the value.
        if (trimPercentage > MAX_TRIM_PERCENTAGE)
        {
          trimPercentage = MAX_TRIM_PERCENTAGE;
        }

        if (trimPercentage < MIN_TRIM_PERCENTAGE)
        {
          trimPercentage = MIN_TRIM_PERCENTAGE;
        }

        // Trim period
        trimFrequencySec = !string.IsNullOrWhiteSpace(appSettings["TrimFrequencySec"]) ?
                              Convert.ToInt32(appSettings["TrimFrequencySec"]) : DEFAULT_TRIM_PERIOD_SECONDS;

        // Bound the value.
        if (trimFrequencySec > MAX_TRIM_PERIOD_SECONDS)
        {
          trimFrequencySec = MAX_TRIM_PERIOD_SECONDS;
        }

        if (trimFrequencySec < MIN_TRIM_PERIOD_SECONDS)
        {
          trimFrequencySec = MIN_TRIM_PERIOD_SECONDS;
        }

        // Cache item expire after hit period
        expireTimeAfterHitMin = !string.IsNullOrWhiteSpace(appSettings["ExpireTimeAfterHitMin"]) ?
                                   Convert.ToInt32(appSettings["ExpireTimeAfterHitMin"]) : DEFAULT_EXPIRE_TIME_AFTER_HIT_MIN;

        // Bound the value.
        if (expireTimeAfterHitMin > MAX_EXPIRE_TIME_AFTER_HIT_MIN)
        {
          expireTimeAfterHitMin = MAX_EXPIRE_TIME_AFTER_HIT_MIN;
        }

        if (expireTimeAfterHitMin < MIN_EXPIRE_TIME_AFTER_HIT_MIN)
        {
          expireTimeAfterHitMin = MIN_EXPIRE_TIME_AFTER_HIT_MIN;
        }

        // Offline download queue depth
        queueDepth = !string.IsNullOrWhiteSpace(appSettings["QueueDepth"]) ?
                        Convert.ToInt32(appSettings["QueueDepth"]) : DEFAULT_QUEUE_DEPTH;

        // Bound the value.
        if (queueDepth > MAX_QUEUE_DEPTH)
        {
          queueDepth = MAX_QUEUE_DEPTH;
        }

        if (queueDepth < MIN_QUEUE_DEPTH)
        {
          queueDepth = MIN_QUEUE_DEPTH;
        }

        // Cache item time to live period
        cacheItemTTLHours = !string.IsNullOrWhiteSpace(appSettings["CacheItemTTLHours"]) ?
                               Convert.ToInt32(appSettings["CacheItemTTLHours"]) : DEFAULT_CACHE_ITEM_TTL_HOURS;

        // Bound the value.
        if (cacheItemTTLHours > MAX_CACHE_ITEM_TTL_HOURS)
        {
          cacheItemTTLHours = MAX_CACHE_ITEM_TTL_HOURS;
        }

        if (cacheItemTTLHours < MIN_CACHE_ITEM_TTL_HOURS)
        {
          cacheItemTTLHours = MIN_CACHE_ITEM_TTL_HOURS;
        }

        // Revision fetch size
        revisionFetchLimit = !string.IsNullOrWhiteSpace(appSettings["RevisionFetchLimit"]) ?
                                Convert.ToInt32(appSettings["RevisionFetchLimit"]) : DEFAULT_REVISION_FETCH_LIMIT;

        // Bound the value.
        if (revisionFetchLimit > MAX_REVISION_FETCH_LIMIT)
        {
          revisionFetchLimit = MAX_REVISION_FETCH_LIMIT;
        }

        // MAX equals the default here, so any configured value ends up between 128 and 256.
        if (revisionFetchLimit < MIN_REVISION_FETCH_LIMIT)
        {
          revisionFetchLimit = MIN_REVISION_FETCH_LIMIT;
        }

        // Monitor poll interval
        pollFrequencySec = !string.IsNullOrWhiteSpace(appSettings["PollFrequencySec"]) ?
                              Convert.ToInt32(appSettings["PollFrequencySec"]) : DEFAULT_POLL_FREQUENCY_SEC;

        // Bound the value.
        if (pollFrequencySec > MAX_POLL_FREQUENCY_SEC)
        {
          pollFrequencySec = MAX_POLL_FREQUENCY_SEC;
        }

        if (pollFrequencySec < MIN_POLL_FREQUENCY_SEC)
        {
          pollFrequencySec = MIN_POLL_FREQUENCY_SEC;
        }

        // System tray process load
        showSystemTray = !string.IsNullOrWhiteSpace(appSettings["ShowSystemTrayUI"]) ?
                            Convert.ToBoolean(appSettings["ShowSystemTrayUI"]) : DEFAULT_SHOW_SYSTEM_TRAY;
      }
      catch (Exception)
      {
        // Reached for any failed read or parse, for example ShowSystemTrayUI set to "1" or "yes",
        // which Convert.ToBoolean rejects. Values read before the failure are overwritten with
        // defaults too.
        context.GetLogger().Warn("Cache failed to retrieve settings. Use defaults.");
        targetNode = "cache-target.example";
        diskCacheLimitMB = DEFAULT_DISK_CACHE_LIMIT_MB;
        trimPercentage = DEFAULT_TRIM_PERCENTAGE;
        trimFrequencySec = DEFAULT_TRIM_PERIOD_SECONDS;
        expireTimeAfterHitMin = DEFAULT_EXPIRE_TIME_AFTER_HIT_MIN;
        queueDepth = DEFAULT_QUEUE_DEPTH;
        cacheItemTTLHours = DEFAULT_CACHE_ITEM_TTL_HOURS;
        revisionFetchLimit = DEFAULT_REVISION_FETCH_LIMIT;
        pollFrequencySec = DEFAULT_POLL_FREQUENCY_SEC;
        showSystemTray = DEFAULT_SHOW_SYSTEM_TRAY;
      }

      // Now that we have the config settings, initialize our main cache.
      NameValueCollection collection = new NameValueCollection();

      // Zero lets MemoryCache derive its own memory limits. Entries hold only path strings, so
      // disk size is enforced by the trim timer, not by memory pressure.
      collection.Add("CacheMemoryLimit", "0");

      collection.Add("PhysicalMemoryLimitPercentage", "0");

      // Interval at which MemoryCache checks memory use against the limits above.
      collection.Add("PollingInterval", "01:00:00");

      internalCache = new MemoryCache("PacCache", collection);

      TimerCallback timerDelegate = new TimerCallback(TrimCache);
      // The first tick comes after 60 s, then one every TrimFrequencySec (60 to 3600 s, at most
      // 3,600,000 ms). Until Init sets RootCachePath, a tick's directory scan fails and Trim only
      // logs a warning. System.Threading.Timer does not wait for a running callback, so a slow
      // scan can overlap the next tick.
      cacheTrimTimer = new Timer(timerDelegate, null, 60000, TrimFrequencySec * 1000);
    }
    #endregion Constructor and Init Method

    #region Singleton Methods

    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static ICacheManager Instance
    {
      get
      {
        // If singleton instance is not initialized, lock sync root till this client completes its initialization.
        if (instance == null)
        {
          // Double-checked locking. The field is volatile, so a thread that skips the lock sees a
          // fully constructed instance. Instance does not call Init; callers must call it before
          // any path is used.
          lock (syncRoot)
          {
            // Make sure we have a value, and instance is not initialized by other thread.
            if (instance == null)
            {
              instance = new PacCacheManager();
            }
          }
        }

        return instance;
      }
    }

    /// <summary>
    /// Initialize the cache root path and load existing cache data.
    /// </summary>
    public void Init(string rootCachePath)
    {
      // Order matters. Log cleanup and migration read the parent of RootCachePath. Migration
      // creates the root when it holds no GUID folders. PrimeCache runs last so migrated files get
      // registered. A null or empty path makes Directory.GetParent throw, and Init does not catch
      // it.
      this.rootCachePath = rootCachePath;

      // Clean up old PAC log files.
      CleanUpOldPacLogs();

      // Check if migration is needed.
      MigrateOldCache();

      // Load local data.
      PrimeCache(rootCachePath);

      context.GetLogger().Info("Cache initialized.");
      context.GetLogger().InfoFormat("Cache settings. CacheLimit: {0}, TrimPercent: {1}, TrimFreqeuncy: {2}, QueueDepth: {3}, RevisionFetchLimit: {4}, PollFrequency: {5}", DiskCacheLimitMB, TrimPercentage, TrimFrequencySec, QueueDepth, RevisionFetchLimit, PollFrequencySec);
    }
    #endregion Singleton Methods

    #region ICacheManager Public Methods

    /// <summary> 
    /// Add the downloaded to cache.
    /// </summary>
    /// <param name="cachePathKey">A string containing the path at which to file is cached.</param>
    /// <param name="stream">A stream of raw file contents.</param>
    /// <returns>Origianlly cached file path.</returns>
    public string Add(string cachePathKey, Stream stream)
    {
      // A null key or stream returns null without touching the disk or the map.
      if (cachePathKey == null || stream == null)
      {
        return null;
      }

      try
      {
        // An existing file is not overwritten, only registered below. CopyExisting, by contrast,
        // replaces the file.
        if (!File.Exists(cachePathKey))
        {
          // Make sure the parent directory exists.
          DirectoryInfo tempDirInfo = new DirectoryInfo(cachePathKey);

          // This is the parent of the file path. A key with no parent throws here, and the method
          // returns null.
          if (!Directory.Exists(tempDirInfo.Parent.FullName))
          {
            Directory.CreateDirectory(tempDirInfo.Parent.FullName);
          }
          
          // Temporary file beside the target file.
          string tempFilePath = cachePathKey + ".tmp";

          // Cache to a temp file then change file name to remove
          // restriction for simultaneous access; instead relies on
          // associated version info for file access concurrency.
          stream.Seek(0, SeekOrigin.Begin);

          // Seek needs a seekable stream; otherwise it throws and null is returned. The using
          // disposes the caller's stream, so callers must not reuse it afterwards.
          using (Stream saveAs = stream)
          {
            using (FileStream tempFile = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
            {
              stream.CopyTo(tempFile);
            }
          }

          try
          {
            // A failed Move is only logged. Execution continues; the key is returned only if a
            // file is at its final name.
            File.Move(tempFilePath, cachePathKey);
          }
          catch (Exception exception)
          {
            context.GetLogger().Warn(exception);
          }

          try
          {
            // After a successful Move this path no longer exists and File.Delete does nothing. It
            // matters only when Move failed. PrimeCache also removes leftover .tmp files at
            // startup.
            File.Delete(tempFilePath);
          }
          catch (Exception fileDeleteException)
          {
            context.GetLogger().Warn(fileDeleteException);
          }
        }

        if (!File.Exists(cachePathKey))
        {
          return null;
        }

        // Leave the item in the cache map for later hit/miss counts
        if (!Contains(cachePathKey))
        {
          AddItem(cachePathKey);
        }

        return cachePathKey;
      }
      catch (Exception e)
      {
        context.GetLogger().Warn(e);
        return null;
      }
    }

    /// <summary>
    /// Copy an existing file into the cache with the given key.
    /// </summary>
    /// <param name="cachePathKey">A string containing the path at which the file is desired to be cached at.</param>
    /// <param name="existingFile">Source for existing downloaded model file.</param>
    /// <param name="removeExisting">Whether to remove the existing file after caching.</param>
    /// <returns>Origianlly cached model file path.</returns>
    public string CopyExisting(string cachePathKey, string existingFile, bool removeExisting)
    {
      if (cachePathKey == null || existingFile == null)
      {
        return null;
      }

      // Set once the file at the key is being written, which is when the catch has a partial file.
      bool writing = false;
      try
      {
        DirectoryInfo tempDirInfo = new DirectoryInfo(cachePathKey);

        if (!Directory.Exists(tempDirInfo.Parent.FullName))
        {
          Directory.CreateDirectory(tempDirInfo.Parent.FullName);
        }

        // Copy to the cache location
        using (FileStream sourceStream = new FileStream(existingFile, FileMode.Open, FileAccess.Read))
        {
          // FileMode.Create replaces any file already at the key and writes in place without a
          // temp file, so the catch below removes partial output.
          writing = true;
          using (FileStream cacheFile = new FileStream(cachePathKey, FileMode.Create, FileAccess.Write))
          {
            sourceStream.CopyTo(cacheFile);
          }
        }

        // Delete the original if desired
        if (removeExisting)
        {
          // The source is deleted only after the copy completed. A failed delete is logged and the
          // key is still returned.
          try
          {
            File.Delete(existingFile);
          }
          catch (Exception deleteException)
          {
            context.GetLogger().Warn(deleteException);
          }
        }

        // Leave the item in the cache map for later hit/miss counts
        if (!Contains(cachePathKey))
        {
          AddItem(cachePathKey);
        }

        return cachePathKey;
      }
      catch (Exception e)
      {
        context.GetLogger().Warn(e);

        // Something went wrong with the file copy. We won't add it, 
        // so go ahead and try to clean up the half-written file.
        if (writing && File.Exists(cachePathKey))
        {
          // A failure before writing began, such as a missing source file, leaves a file that
          // already existed at the key in place.
          try
          {
            File.Delete(cachePathKey);
          }
          catch (Exception deleteException)
          {
            context.GetLogger().Error(deleteException);
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Gets the file stream at the provided key. Returns null if file is not in cache.
    /// </summary>
    /// <param name="cachePathKey">A string containing the path at which to file is cached.</param>
    /// <returns>File stream for the cached file.</returns>
    public Stream Get(string cachePathKey)
    {
      if (cachePathKey == null)
      {
        return null;
      }

      bool isHit = false;
      try
      {
        // Only the map is checked here, not the disk; Contains also requires the file to exist.
        if (internalCache.Contains(cachePathKey))
        {
          context.GetLogger().InfoFormat("Cache hit. Key: {0}", cachePathKey);
          // The counters share cacheRateLock with TrimCache, which resets them every tick.
          lock (cacheRateLock)
          {
            cacheHit++;
          }

          isHit = true;

          // The caller owns the returned stream and must dispose it. FileShare.Read lets other
          // readers open the file. While it is open, an eviction's File.Delete fails and the file
          // stays on disk.
          return System.IO.File.Open(cachePathKey, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
        }
        else
        {
          context.GetLogger().InfoFormat("Cache miss. Key: {0}", cachePathKey);
          lock (cacheRateLock)
          {
            cacheMiss++;
          }

          return null;
        }
      }
      catch (Exception exception)
      {
        context.GetLogger().Warn(string.Format("Cache encountered a problem retrieving a cached item. Key: {0}", cachePathKey), exception);
        return null;
      }
      finally
      {
        // isHit is set before File.Open, so the entry is renewed even when opening throws. A hit
        // replaces the policy: the lifetime switches from CacheItemTTLHours (default 72 h) to a
        // sliding ExpireTimeAfterHitMin (default 60 min), renewed on each hit.
        if (isHit)
        {
          // Reset time to full life since item was retrieved.
          try
          {
            internalCache.Set(cachePathKey, cachePathKey, CreateEvictionPolicy(cachePathKey, TimeSpan.FromMinutes(this.ExpireTimeAfterHitMin)));
          }
          catch (Exception exception)
          {
            context.GetLogger().Warn(string.Format("Cache update of key expiration failed. Key: {0}", cachePathKey), exception);
          }
        }
      }
    }

    /// <summary>
    /// Removes the specified file (and cache bookkeeping entry) from the cache.
    /// </summary>
    /// <param name="cachePathKey">A string containing the path at which to file is cached.</param>
    /// <returns>Object that was removed from the cache.</returns>
    public string Remove(string cachePathKey)
    {
      // Null returns null. Otherwise the result is the stored value, which equals the key, or null
      // when the key was not in the map.
      if (cachePathKey == null)
      {
        return null;
      }

      try
      {
        // This triggers the ItemFromCacheRemoved event which
        // takes care of the actual file removal
        return (string)internalCache.Remove(cachePathKey);
      }
      catch (Exception e)
      {
        context.GetLogger().Warn(string.Format("Cache could not remove item. Key: {0}", cachePathKey), e);
        return null;
      }
    }

    /// <summary> 
    /// Check whether the file is downloaded to cache.
    /// </summary> 
    /// <param name="cachePathKey">A string containing the path at which to file is cached.</param>
    /// <returns>Whether the file is downloaded to cache.</returns> 
    public bool Contains(string cachePathKey)
    {
      if (cachePathKey == null)
      {
        return false;
      }

      try
      {
        // True only when the map entry and the file both exist. An unregistered file or an entry
        // whose file was deleted counts as absent. Any exception reads as false.
        return internalCache.Contains(cachePathKey) && File.Exists(cachePathKey);
      }
      catch (Exception)
      {
      }

      return false;
    }

    /// <summary>
    /// Attempt to trim the cache.
    /// </summary>
    /// <param name="percent">The percentage of the cache to remove.</param>
    /// <param name="capacityLimit">The capacity limit of the cache.</param>
    /// <returns>Whether there was an attempt to trim.</returns>
    public bool Trim(int percent, long capacityLimit)
    {
      bool didTry = false;

      // Check the provided stuff
      int trimPercent = percent;

      // Arguments are clamped to the same ranges as the settings: percent to 10..50, capacityLimit
      // (MB) to 500..30720.
      if (trimPercent > MAX_TRIM_PERCENTAGE)
      {
        trimPercent = MAX_TRIM_PERCENTAGE;
      }

      if (trimPercent < MIN_TRIM_PERCENTAGE)
      {
        trimPercent = MIN_TRIM_PERCENTAGE;
      }

      long limit = capacityLimit;

      if (limit > MAX_DISK_CACHE_LIMIT_MB)
      {
        limit = MAX_DISK_CACHE_LIMIT_MB;
      }

      if (limit < MIN_DISK_CACHE_LIMIT_MB)
      {
        limit = MIN_DISK_CACHE_LIMIT_MB;
      }

      try
      {
        // The size covers every file under the root, including .log and .json files that
        // PrimeCache skips and in-progress .tmp files. Those count toward the limit but are never
        // trimmed.
        long cacheSizeBytes = GetDirectorySize(this.RootCachePath);
        // Example: the default 5120 MB is 5,368,709,120 bytes. limit is a long, so the product
        // does not overflow. Trimming happens only above the limit.
        if (cacheSizeBytes > limit * 1024 * 1024)
        {
          // MemoryCache.Trim removes a percentage of entries, not of bytes. Each removal runs
          // ItemFromCacheRemoved, which deletes the file. One tick trims once, so the cache can
          // stay over the limit until later ticks.
          internalCache.Trim(trimPercent);
          didTry = true;
          // Integer division truncates; for example, 5,400,000,000 bytes logs as 5149.
          context.GetLogger().DebugFormat("Cache trimmed. Size: {0}, Limit: {1}, Percent: {2}", (cacheSizeBytes / (1024 * 1024)).ToString("G", CultureInfo.InvariantCulture), limit, trimPercent);
        }
      }
      catch (Exception ex)
      {
        context.GetLogger().Warn("Cache failed to trim.", ex);
      }

      return didTry;
    }

    /// <summary>
    /// Create cache path key from resource url
    /// </summary>
    /// <param name="model">Model resource name, e.g. model.ver, model.rpc, model.rvt.</param>
    /// <param name="episode">Episode timestamp which is identified as model local data version.</param>
    /// <param name="resource">Resource server relative url, e.g. /AdDataServices/data/sgphdmsit01/DMS_US/12345_0.ver.</param>
    /// <returns>Cache file path.</returns>
    public string CreateCachePathKey(string model, string episode, string resource)
    {
      // Keys are full file paths under RootCachePath, so the map key and the file on disk are the
      // same string. A leading slash of a server-relative resource would make it rooted.
      return System.IO.Path.Combine(RootCachePath, model, resource.TrimStart('/', '\\'));
    }
    #endregion ICacheManager Public Methods

    #region Private Methods

    /// <summary>
    /// Any GUID-named folder directly under the root counts as migrated. A missing root, or one
    /// without such folders, makes Init run migration.
    /// </summary>
    private bool IsMigrated()
    {
      // Figure out if any files have been migrated (i.e. are we looking at an old or new cache?).
      if (Directory.Exists(RootCachePath))
      {
        string[] dirs = Directory.GetDirectories(RootCachePath);

        foreach (string sub in dirs)
        {
          // The new cache has model GUID directories which have substructure.
          // If we find a directory that is a GUID, then we will assume this is a new cache.
          string subName = new DirectoryInfo(sub).Name;
          Guid foundGuid;
          if (Guid.TryParse(subName, out foundGuid))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Deletes files named RevitPAC.* in the parent of RootCachePath, not inside the cache. A
    /// failed delete is logged and the rest continue.
    /// </summary>
    private void CleanUpOldPacLogs()
    {
      // Returns null when RootCachePath is a drive root, which skips cleanup.
      DirectoryInfo parentDir = Directory.GetParent(RootCachePath);

      if (parentDir != null)
      {
        string parentPath = parentDir.FullName;

        if (parentPath != null)
        {
          if (Directory.Exists(parentPath))
          {
            int cleaned = 0;

            string[] toDelete = Directory.GetFiles(parentPath, "RevitPAC.*");

            foreach (string delPath in toDelete)
            {
              try
              {
                File.Delete(delPath);
                cleaned++;
              }
              catch (Exception ex)
              {
                context.GetLogger().Error(ex);
              }
            }

            if (cleaned > 0)
            {
              context.GetLogger().InfoFormat("Cleaned up {0} old-style PAC log{1}.", cleaned, cleaned == 1 ? "" : "s");
            }
          }
        }
      }
    }

    /// <summary>
    /// Once a GUID folder exists under the root, later starts skip migration. Any failure is
    /// logged, and Init continues with PrimeCache.
    /// </summary>
    private void MigrateOldCache()
    {
      if (!IsMigrated())
      {
        try
        {
          context.GetLogger().Info("New format PAC cache does not exist or is not populated; starting migration from old format PAC cache(s).");

          FileUtils.CreateDirectory(RootCachePath);

          MigrateRevitVersions();

          context.GetLogger().Info("Cache migration is complete.");
        }
        catch (Exception e)
        {
          context.GetLogger().Error(e);
        }
      }
    }

    /// <summary>
    /// Copies only the .ver and .res files of each model GUID; the model folders' contents are not
    /// copied. A target folder is created for every GUID folder, even one without a matching .ver
    /// file.
    /// </summary>
    private void MigratePacCache(string pacCacheDir)
    {
      // Get a list of version-index files.
      List<string> files = new List<string>(Directory.GetFiles(pacCacheDir, string.Format("*.{0}", "ver")));

      // Extract a list of GUIDs from the version-index files.
      List<string> cacheVersionFileNames = new List<string>();

      files.ForEach(x =>
      {
        // "<guid>.ver" yields "<guid>". The later Contains is an ordinal, case-sensitive match
        // against folder names.
        cacheVersionFileNames.Add(Path.GetFileNameWithoutExtension(new DirectoryInfo(x).Name));
      });

      // Get a list of cache directories.
      string[] dirs = Directory.GetDirectories(pacCacheDir);

      foreach (string dir in dirs)
      {
        try
        {
          string name = new DirectoryInfo(dir).Name;

          Guid foundGuid;
          if (Guid.TryParse(name, out foundGuid))
          {
            // We've found a GUID cache directory.
            string pacDir = Path.Combine(RootCachePath, name);

            FileUtils.CreateDirectory(pacDir);

            // Migrate that GUID cache directory if we have a matching version file.
            if (cacheVersionFileNames.Contains(name))
            {
              MigrateVersionAndResourceFiles(name, pacCacheDir, pacDir);
            }
          }
        }
        catch (Exception e)
        {
          context.GetLogger().Error(e);
        }
      }

      FileUtils.DumpDirectory(pacCacheDir);
    }

    private void MigrateProjects(string ssoUserDir)
    {
      string[] projectDirs = Directory.GetDirectories(ssoUserDir);

      foreach (string projectDir in projectDirs)
      {
        try
        {
          string name = new DirectoryInfo(projectDir).Name;

          Guid foundGuid;
          // Only GUID-named project folders are searched for a PacCache subfolder.
          if (Guid.TryParse(name, out foundGuid))
          {
            string currentPacDir = Path.Combine(projectDir, "PacCache");

            if (Directory.Exists(currentPacDir))
            {
              MigratePacCache(currentPacDir);
            }
          }
        }
        catch (Exception e)
        {
          context.GetLogger().Error(e);
        }
      }
    }

    /// <summary>
    /// Old layout: &lt;sibling of root&gt;\CollaborationCache\&lt;user&gt;\&lt;project
    /// GUID&gt;\PacCache\&lt;model GUID&gt;.ver/.res. A sibling qualifies only if its name contains
    /// both "Autodesk" and "Revit", case-sensitive. Each level has its own try/catch, so one bad
    /// folder does not stop the rest.
    /// </summary>
    private void MigrateRevitVersions()
    {
      string parentDir = Directory.GetParent(RootCachePath).FullName;

      if (Directory.Exists(parentDir))
      {
        string[] revitDirs = Directory.GetDirectories(parentDir);

        foreach (string revitDir in revitDirs)
        {
          try
          {
            string name = new DirectoryInfo(revitDir).Name;

            if (name.Contains("Autodesk") && name.Contains("Revit"))
            {
              string collabCacheDir = Path.Combine(revitDir, "CollaborationCache");

              if (Directory.Exists(collabCacheDir))
              {
                MigrateSsoUsers(collabCacheDir);
              }
            }
          }
          catch (Exception e)
          {
            context.GetLogger().Error(e);
          }
        }
      }
    }

    private void MigrateSsoUsers(string collaborationCacheDir)
    {
      string[] ssoUserDirs = Directory.GetDirectories(collaborationCacheDir);

      foreach (string ssoDir in ssoUserDirs)
      {
        try
        {
          MigrateProjects(ssoDir);
        }
        catch (Exception e)
        {
          context.GetLogger().Error(e);
        }
      }
    }

    private void MigrateVersionAndResourceFiles(string modelId, string sourceDir, string destDir)
    {
      string verFileName = string.Format("{0}.{1}", modelId, "ver");
      string verFileOld = Path.Combine(sourceDir, verFileName);
      string verFileNew = Path.Combine(destDir, verFileName);

      string resFileName = string.Format("{0}.{1}", modelId, "res");
      string resFileOld = Path.Combine(sourceDir, resFileName);
      string resFileNew = Path.Combine(destDir, resFileName);

      // Both files need to have existed or we don't do the migration.
      if (File.Exists(verFileOld) && File.Exists(resFileOld))
      {
        // If we haven't yet migrated, or if the existing copy was created later than the source, do the copy.
        if (!File.Exists(verFileNew) || File.GetCreationTime(verFileOld) < File.GetCreationTime(verFileNew))
        {
          // Copies when no migrated .ver exists yet, or when the source .ver has an older creation
          // time than the migrated one. If the second copy fails, the exception reaches
          // MigratePacCache and is logged there.
          File.Copy(verFileOld, verFileNew, true);
          File.Copy(resFileOld, resFileNew, true);
        }
      }
    }

    /// <summary>
    /// Prime the cache on startup with any existing data.
    /// </summary>
    private void PrimeCache(string directory)
    {
      // Recurses depth-first, so subfolders are handled before this folder's files. Throws if the
      // directory does not exist; Init does not catch it.
      string[] dirs = Directory.GetDirectories(directory);

      foreach (string dir in dirs)
      {
        // Recurse for each directory.
        PrimeCache(dir);
      }

      string[] files = Directory.GetFiles(directory);
      if(files == null)
      {
        return;
      }

      if (files.Length > 0)
      {
        foreach (string file in files)
        {
          // Clean up tmp files
          if (Path.GetExtension(file) == ".tmp")
          {
            // .tmp files are leftovers of an unfinished Add; they are deleted and never
            // registered.
            try
            {
              File.Delete(file);
            }
            catch (Exception e)
            {
              context.GetLogger().Error(e);
            }
          }
          else if (Path.GetExtension(file) != ".log" && Path.GetExtension(file) != ".json")
          {
            // Every other file except .log and .json, including migrated .ver and .res files, is
            // registered with the CacheItemTTLHours lifetime and can be trimmed or expire.
            AddItem(file);
          }
        }
      }
      else
      {
        // A folder with no files, even if it has subfolders, goes to DeleteVersionDirectory. That
        // method removes it only when it is empty and sits two levels below a PacCache folder.
        DeleteVersionDirectory(new DirectoryInfo(directory));
      }
    }

    private void TrimCache(object state)
    {
      // Resets the hit/miss window under cacheRateLock. Trim runs outside the lock, so Get is not
      // blocked during the directory scan.
      lock (cacheRateLock)
      {
        try
        {
          cacheRateEnd = DateTime.UtcNow;
          TimeSpan dur = cacheRateEnd - cacheRateStart;
          double Minutes = dur.TotalMinutes;

          if (Minutes < 1)
          {
            Minutes = 1;
          }

          context.GetAnalyticsLogger().Info(new Dictionary<string, object>() { { "CacheHit", cacheHit }, { "CacheMiss", cacheMiss }, { "CacheHitRate", cacheHit / Minutes }, { "CacheMissRate", cacheMiss / Minutes } });
        }
        catch (Exception ex)
        {
          context.GetLogger().Warn("Unable to log stats.", ex);
        }
        finally
        {
          // Reset stats in place.
          cacheHit = 0;
          cacheMiss = 0;
          cacheRateStart = DateTime.UtcNow;
        }
      }

      Trim(this.TrimPercentage, this.DiskCacheLimitMB);
    }
    #endregion Private Methods

    #region Private Events and Helper Methods

    /// <summary> 
    /// Add the file to the cache item list if it is not there yet.
    /// </summary> 
    /// <param name="cachePathKey">A string containing the path at which to file is cached.</param>
    private void AddItem(string cachePathKey)
    {
      if(Contains(cachePathKey))
        return;
      // MemoryCache.Add leaves an existing entry untouched, so a key still in the map keeps its
      // current policy even when its file is missing. New entries get a sliding lifetime of
      // CacheItemTTLHours (24 to 168 h).
      internalCache.Add(cachePathKey, cachePathKey, CreateEvictionPolicy(cachePathKey, TimeSpan.FromHours(this.CacheItemTTLHours)));
    }

    /// <summary> 
    /// Cache item removed event.
    /// </summary> 
    /// <param name="arguments">The cache item removed arguments.</param>
    private void ItemFromCacheRemoved(CacheEntryRemovedArguments arguments)
    {
      // Get's re-set replaces the entry: the key is still cached, so its file stays.
      if (internalCache.Contains(arguments.CacheItem.Key))
      {
        return;
      }

      // Only remove the file, which is our responsibility; the version
      // file is not our responsibility / not inside our cache.
      try
      {
        // Runs on expiry, Trim eviction and Remove alike. The key is the file path, so the file is
        // deleted. A failure, such as the file still being open, is swallowed.
        File.Delete(arguments.CacheItem.Key);
        context.GetLogger().DebugFormat("Cache item removed. Reason: {0}, Key: {1}, Value: {2}", arguments.RemovedReason.ToString(), arguments.CacheItem.Key, arguments.CacheItem.Value.ToString());
      }
      catch (Exception)
      {
      }

      // Always try a cache version directory cleanup!
      DeleteVersionDirectory(new DirectoryInfo(arguments.CacheItem.Key).Parent);
    }

    /// <summary>
    /// Create an eviction policy
    /// </summary>
    /// <param name="key">The cache item key.</param>
    /// <param name="expireTime">Last expired time.</param> 
    private CacheItemPolicy CreateEvictionPolicy(string key, TimeSpan expireTime)
    {
      CacheItemPolicy policy = new CacheItemPolicy()
      {
        SlidingExpiration = expireTime
      };
      // Every entry gets this callback, so any removal from the map also deletes the backing file.
      policy.RemovedCallback = new CacheEntryRemovedCallback(ItemFromCacheRemoved);

      return policy;
    }

    /// <summary>
    /// Remove stale items in the right cache version GUID directory.
    /// </summary>
    /// <param name="directoryInfo">The directory to remove.</param>
    private void DeleteVersionDirectory(DirectoryInfo directoryInfo)
    {
      try
      {
        // Only a folder two levels below one named PacCache is removed. DirectoryInfo.Delete()
        // without recursion fails on a non-empty folder, so only empty folders go. That failure,
        // or a missing grandparent, is logged as a warning.
        if (directoryInfo.Parent.Parent.Name == "PacCache")
        {
          directoryInfo.Delete();
        }
      }
      catch (Exception e)
      {
        context.GetLogger().Warn(e);
      }
    }

    /// <summary>
    /// Returns the directory size
    /// </summary>
    private static long GetDirectorySize(string folderPath)
    {
      DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
      // Throws when folderPath is missing or empty; Trim catches it. The whole tree is enumerated
      // on each call, so cost grows with file count.
      return directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
    }
    #endregion Private Events and Helper Methods

    #region IDisposable Methods

    /// <summary>
    /// The dispose method that implements IDisposable.
    /// Do not make this method virtual.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to
      // take this object off the finalization queue 
      // and prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Allow derived classes to dispose managed resources.
    /// </summary>
    /// <param name="disposing">Whether this is disposing.</param>
    public virtual void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (!this.disposed)
      {
        // If disposing equals true, dispose all managed 
        // and unmanaged resources.
        if (disposing)
        {
          // Dispose managed resources to break references.
          if (cacheTrimTimer != null)
          {
            // The timer is stopped before the cache is disposed, so no new tick trims a disposed
            // cache. A tick already running is not awaited.
            cacheTrimTimer.Dispose();
          }

          if (internalCache != null)
          {
            internalCache.Dispose();
          }
        }

        // Note disposing has been done.
        disposed = true;
      }
    }
    #endregion IDisposable Methods
  }
}
