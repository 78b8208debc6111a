/*
 * Reads, writes and deletes model data and message results in Amazon S3 buckets, using one of two
 * access paths. Data addressed by project, model and key goes through the AWS SDK TransferUtility,
 * while data addressed by an HTTP or HTTPS URI goes through one shared HttpClient. Each call asks
 * the injected factory for a fresh S3 client, transfer utility and retry options, takes the bucket
 * from the request's DataLocation metadata or else the configured region bucket, and builds keys
 * with the base class's CreateKey. Every upload ends in PutDataAsync or PutResultAsync, which put
 * a content hash into the object's metadata before the retried upload. The HTTP file download
 * checks the response's hash header, or its content length, against the written file. Download
 * parallelism is read from StorageConfiguration in the static constructor, and transfer settings
 * in the instance constructors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Autodesk.RevitServer.Storage.Configuration;
using Autodesk.RevitServer.Storage.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Keeps no per-request state: each operation creates its own S3 client and transfer utility
    /// through _s3ClientFactory, and only the HttpClient, the transfer configuration and the hasher
    /// live as long as the instance.
    /// </summary>
    public class S3DataStorage : BaseDataStorage, IDataStorage
    {
        #region constructor
        /// <summary>
        /// Receives debug traces, warnings and errors from every operation, and is also handed to
        /// the HTTP diagnostic handler in the constructors.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Passed only to the HttpDiagnosticHandler wrapped around _client; no method here uses it
        /// directly.
        /// </summary>
        private readonly IRevitStorageClientEventBuilder _revitStorageClientEventBuilder;
        /// <summary>
        /// Shared client for every URI-based operation: the HTTP GetFileAsync and GetStreamAsync,
        /// the HEAD probe in CheckIfHashExistsInS3 and the HTTP DeleteStreamAsync. Requests pass
        /// through the diagnostic handler before reaching the inner handler.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Starting degree of parallelism for GetMultipleFilesAysnc: 32 unless the static
        /// constructor replaces it with a non-zero configured value.
        /// </summary>
        private static readonly int InitialDownloadThreadsNum = 32;
        /// <summary>
        /// Upper bound for doubling the degree of parallelism in GetMultipleFilesAysnc: 128 unless
        /// configured otherwise.
        /// </summary>
        private static readonly int MaxDownloadThreadsNum = 128;
        /// <summary>
        /// Only HTTP and HTTPS URIs are accepted; the URI-based methods pass request.Uri.Scheme and
        /// this list to Guard.IsSupportedScheme.
        /// </summary>
        private static readonly string[] _supportedSchemes = { Uri.UriSchemeHttp, Uri.UriSchemeHttps };

        /// <summary>
        /// Runs after the field initializers above, so a configured value of 0 keeps the built-in
        /// default. For example, InitParallelNum = 0 and MaxParallelNum = 64 give a start of 32 and
        /// a cap of 64.
        /// </summary>
        static S3DataStorage()
        {

            if (StorageConfiguration.Section.S3.Download.InitParallelNum != 0)
            {
                InitialDownloadThreadsNum = StorageConfiguration.Section.S3.Download.InitParallelNum;
            }

            if (StorageConfiguration.Section.S3.Download.MaxParallelNum != 0)
            {
                MaxDownloadThreadsNum = StorageConfiguration.Section.S3.Download.MaxParallelNum;
            }
        }

        /// <summary>
        /// Wraps a default HttpClientHandler in the diagnostic handler; every other dependency is
        /// stored as given.
        /// </summary>
        public S3DataStorage(IS3ClientFactory s3ClientFactory, IStreamHasher hasher, ILogger logger, IRevitStorageClientEventBuilder revitStorageClientEventBuilder)
        {
            _transferConfig = CreateTransferUtilityConfig();
            _s3ClientFactory = s3ClientFactory;
            _hasher = hasher;
            _logger = logger;
            _revitStorageClientEventBuilder = revitStorageClientEventBuilder;
            // for GetFile and GetStream (HTTP Get)
            _client = HttpClientFactory.Create(new HttpClientHandler(), 
                new HttpDiagnosticHandler("S3DataStorage", _logger, _revitStorageClientEventBuilder));
        }

        /// <summary>
        /// Same setup as the public constructor, except that the caller supplies the innermost
        /// HttpMessageHandler that _client sends through after the diagnostic handler.
        /// </summary>
        internal S3DataStorage(IS3ClientFactory s3ClientFactory, IStreamHasher hasher, ILogger logger, IRevitStorageClientEventBuilder revitStorageClientEventBuilder, HttpMessageHandler httpMessageHandler)
        {
            _transferConfig = CreateTransferUtilityConfig();
            _s3ClientFactory = s3ClientFactory;
            _hasher = hasher;
            _logger = logger;
            _revitStorageClientEventBuilder = revitStorageClientEventBuilder;
            // for GetFile and GetStream (HTTP Get)
            _client = HttpClientFactory.Create(httpMessageHandler, 
                new HttpDiagnosticHandler("S3DataStorage", _logger, _revitStorageClientEventBuilder));
        }

        #endregion

        /// <summary>
        /// Identifies this storage by a fixed name.
        /// </summary>
        public string Name => "S3";

        /// <summary>
        /// Answers only two tags, both read from configuration: DataLocation gives the region
        /// bucket name and Region gives the region system name. Any other tag returns false with
        /// value left null. DataLocation is the same tag name that GetBucketName looks for in
        /// request metadata.
        /// </summary>
        public bool TryGetConfigurationValue(string tag, out object value)
        {
            Guard.IsNullOrWhiteSpace(tag, nameof(tag));
            value = null;
            if (tag == "DataLocation")
            {
                value = StorageConfiguration.Section.S3.Region.BucketName;
                return true;
            }
            else if (tag == "Region")
            {
                value = StorageConfiguration.Section.S3.Region.SystemName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a complete S3 path for a Project ID / Model ID pair to save model version data to.
        /// </summary>
        /// <param name="projectId">The Project ID.</param>
        /// <param name="modelId">The Model ID.</param>
        /// <returns>The complete S3 path.</returns>
        public string CreatePath(Guid projectId, Guid modelId)
        {
            // The configured PathFormat receives projectId as argument {0} and modelId as {1};
            // using the invariant culture keeps the result independent of the current thread
            // culture.
            return string.Format(CultureInfo.InvariantCulture, StorageConfiguration.Section.KeyPath.PathFormat, projectId, modelId);
        }

        public string CreateMessageKey(string keyPath)
        {
            // Prefixes keyPath with the configured message-store root and turns every backslash
            // into a forward slash. For example, root msg and keyPath a\b.json give msg/a/b.json.
            // PutResultAsync writes under this key and GetMessageResultAsync reads from it.
            return string.Join("/", StorageConfiguration.Section.S3.MessageStore.Root, keyPath).Replace("\\", "/");
        }

        /// <summary>
        /// Downloads a stream from Amazon S3 and saves it to a file to the specified file path.
        /// </summary>
        /// <param name="request">The model data request.</param>
        /// <param name="filePath">The local file path to save to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The download task.</returns>
        public async Task GetFileAsync(IGetModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            string bucket = GetBucketName(request);
            ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig);

            // The key has three parts (project, model and request key), as built by the base
            // class's CreateKey.
            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

            _logger.LogDebug($"GetFileAsync (AWSSDK): using AWS SDK.  File: {filePath}, Bucket: {bucket}, Key: {key}.");
            // TransferUtility writes the object straight to filePath; this path makes no hash or
            // length check, unlike the HTTP overload.
            await  transfer.DownloadAsync(filePath, bucket, key, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads a stream from Amazon S3 and saves it to a file to the specified file path.
        /// </summary>
        /// <param name="request">The model data request.</param>
        /// <param name="filePath">The local file path to save to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The download task.</returns>
        public async Task GetFileAsync(IGetPublishModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            string bucket = GetBucketName(request);
            ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig);

            // Publish data is keyed by model and key only, without the project ID.
            string key = CreateKey(request.ModelId, request.Key);
            _logger.LogDebug($"GetFileAsync (AWSSDK): using AWS SDK.  File: {filePath}, Bucket: {bucket}, Key: {key}.");
            await transfer.DownloadAsync(filePath, bucket, key, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads multiple objects from Amazon S3 and saves each to the file path mapped to its key.
        /// </summary>
        /// <param name="request">The multiple model data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The download task.</returns>
        public async Task GetMultipleFilesAysnc(IGetMultipleModelDataToFilesRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            // The degree of parallelism lives outside the attempt loop. An outer attempt that
            // follows connection resets therefore starts with the reduced value rather than
            // InitialDownloadThreadsNum.
            int maxDownloadThreadNum = InitialDownloadThreadsNum;
            // Traced through the loop below: the loop check sees 3, 2 and 1 before attempts one,
            // two and three. The catch filters then see 2, 1 and 0, so only the third attempt's
            // failure is exempt from them. Success sets attemptsLeft to 0 to leave the loop.
            int attemptsLeft = 3;
            // The whole download is attempted at most three times. A WebException, either alone or
            // inside an AggregateException, is logged and swallowed, so the next attempt can
            // start. The third attempt's failure is thrown to the caller.
            while(attemptsLeft-- > 0)
            {
                try
                {
                    // A fresh client and transfer utility are created for each outer attempt and
                    // disposed at its end.
                    using (IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request))
                    {
                        string bucket = GetBucketName(request);

                        _logger.LogDebug($"GetMultipleFilesAsync (AWSSDK): Count: {request.KeyPathMapping.Count}, Bucket: {bucket}");
                        ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig);

                        using (transfer)
                        {
                            await Task.Run(() =>
                            {
                                // Work queue mapping each key to its local file path, copied from
                                // the request so the request's mapping is not changed. Because the
                                // copy is made inside each outer attempt, a retried attempt starts
                                // again with every file. A key leaves the queue only after its
                                // download returns without throwing. An empty mapping finishes at
                                // once.
                                ConcurrentDictionary<string, string> allToDownload = new ConcurrentDictionary<string, string>(request.KeyPathMapping);
                                // Counts passes in a row that finished without an exception; any
                                // failed pass resets it to 0.
                                int cleanPasses = 0;
                                while (allToDownload.Count > 0)
                                {
                                    try
                                    {
                                        // The same token stops Parallel.ForEach from scheduling
                                        // more work, and the check inside the body stops each
                                        // download before it starts.
                                        var parallelOptions = new ParallelOptions()
                                        {
                                            MaxDegreeOfParallelism = maxDownloadThreadNum,
                                            CancellationToken = cancellationToken
                                        };

                                        // Each pass takes at most maxDownloadThreadNum entries
                                        // from the queue and runs them in parallel, so one pass is
                                        // one batch. The next batch starts only when every
                                        // download of this one has ended. ConcurrentDictionary
                                        // allows the TryRemove calls while Take is still
                                        // enumerating it.
                                        Parallel.ForEach(allToDownload.Take(maxDownloadThreadNum), parallelOptions, entry =>
                                       {
                                           parallelOptions.CancellationToken.ThrowIfCancellationRequested();
                                           string key = CreateKey(request.ProjectId, request.ModelId, entry.Key);
                                           // Download blocks this worker thread until the file is
                                           // written. The whole loop runs inside Task.Run, so the
                                           // awaiting caller is not blocked.
                                           transfer.Download(entry.Value, bucket, key);
                                           allToDownload.TryRemove(entry.Key, out _);
                                       });
                                        cleanPasses++;
                                    }
                                    catch (AggregateException ae)
                                    {
                                        // A failed pass resets the success streak. Files that did
                                        // finish in that pass are already removed from the queue
                                        // and are not downloaded again.
                                        cleanPasses = 0;
                                        // Handle returns normally only if every inner exception is
                                        // a connection reset, either a bare SocketException or an
                                        // IOException wrapping one. Any other inner exception
                                        // makes Handle throw a new AggregateException holding the
                                        // unhandled ones. That exception leaves the Task.Run
                                        // delegate and reaches the outer catch, which retries only
                                        // WebExceptions.
                                        ae.Handle(x =>
                                        {
                                            bool handled = false;
                                            if (x is IOException && x.InnerException is System.Net.Sockets.SocketException)
                                            {
                                                if ((x.InnerException as System.Net.Sockets.SocketException).SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
                                                {
                                                    handled = true;
                                                }
                                            }
                                            else if (x is System.Net.Sockets.SocketException && (x as System.Net.Sockets.SocketException).SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
                                            {
                                                // This one we know how to handle.
                                                handled = true;
                                            }

                                            // Each inner exception is logged with the current
                                            // degree and whether it counted as handled, before the
                                            // decision is returned.
                                            _logger.LogError(x, $"GetMultipleFilesAsync ({maxDownloadThreadNum} concurrent downloads), {request.KeyPathMapping.Count} files of model {request.ModelId}, error {(handled ? "handled" : "unhandled")}");
                                            return handled;
                                        });
                                        // After a pass that failed only with connection resets,
                                        // the degree is halved and the remaining files are tried
                                        // again. Integer halving from 32 goes 16, 8, 4, 2, 1, 0,
                                        // and reaching 0 rethrows the original AggregateException.
                                        // Its inner exceptions are socket or IO errors, not
                                        // WebExceptions, so the outer catch does not absorb it and
                                        // the whole method fails.
                                        maxDownloadThreadNum = maxDownloadThreadNum / 2;
                                        if (maxDownloadThreadNum == 0)

                                            throw;
                                        // Skips the growth check, since cleanPasses was just
                                        // reset.
                                        continue;
                                    }
                                    // Four passes in a row without an exception double the degree
                                    // while it is below MaxDownloadThreadsNum. With the defaults,
                                    // 32 becomes 64 after four clean passes and 128 after four
                                    // more, then stays there.
                                    if (cleanPasses > 3 && maxDownloadThreadNum < MaxDownloadThreadsNum)
                                    {
                                        // increase HTTP probe
                                        maxDownloadThreadNum = maxDownloadThreadNum * 2;
                                        cleanPasses = 0;
                                    }
                                }
                            }
                            ).ConfigureAwait(false);
                        }
                    }

                    // Reached only once every file has been downloaded; setting 0 ends the attempt
                    // loop.
                    attemptsLeft = 0;
                }
                catch (AggregateException ae) when (attemptsLeft > 0)
                {
                    // Only WebExceptions count as retryable here. If any inner exception is
                    // something else, Handle throws a new AggregateException of those, which
                    // leaves this method even when attempts remain.
                    ae.Handle(x =>
                    {
                        bool handled = x is WebException;
                        _logger.LogError(x, $"GetMultipleFilesAsync (retry loop), {request.KeyPathMapping.Count} files of model {request.ModelId}, error {(handled ? "handled" : "unhandled")}");
                        return handled;
                    });
                }
                catch (WebException) when (attemptsLeft > 0)
                {
                }
            }
        }

        /// <summary>
        /// Downloads a stream from an HTTP target and saves it to a file to the specified file path.
        /// </summary>
        /// <param name="request">The model data request.</param>
        /// <param name="filePath">The local file path to save to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The download task.</returns>
        public async Task GetFileAsync(IGetDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            // Rejects URIs whose scheme is not in SupportedSchemes before any request is sent.
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            // correlationId ties together the log lines of this one download; cfId keeps the
            // X-Amz-Cf-Id value of the latest response for the error logs.
            Guid correlationId = Guid.NewGuid();
            string cfId = "";
            // response stays null until the retry policy returns, which is how the
            // HttpRequestException handler tells a failure inside the policy from a status
            // failure.
            HttpResponseMessage response = null;
            try
            {
                RetryOptions retryOptions = _s3ClientFactory.GetDefaultExponentialRetryOptions();
                // The backoff comes from the factory's default options, but the error detection
                // strategy comes from RetryPolicy.DefaultExponential. That strategy, not this
                // method, decides which exceptions thrown inside the delegate lead to another
                // attempt.
                RetryStrategy retryStrategy = new ExponentialBackoff(null, retryOptions.RetryCount, retryOptions.MinBackoff, retryOptions.MaxBackoff, retryOptions.Backoff, retryOptions.FirstFastRetry);
                RetryPolicy retryPolicy = new RetryPolicy(RetryPolicy.DefaultExponential.ErrorDetectionStrategy, retryStrategy);
                // Local hash from the previous mismatching attempt; the delegate captures it, so
                // it survives between attempts.
                string lastHash = null;
                // The previous attempt's response, released when a new attempt starts.
                HttpResponseMessage lastResponse = null;
                response =  await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                {
                    _logger.LogDebug($"GetFileAsync (HTTP): Correlation Id = {correlationId}, Starting download from Uri {request.Uri} to File {filePath}");
                    // Releases the previous attempt's response before the next GET, which only
                    // happens after an attempt threw.
                    lastResponse?.Dispose();
                    // ResponseHeadersRead makes this return as soon as the headers arrive;
                    // CopyToAsync reads the body later.
                    HttpResponseMessage responseInternal = await _client.GetWithRetryAsync(retryOptions, request.Uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    lastResponse = responseInternal;

                    cfId = ExtractCFID(responseInternal);
                    _logger.LogDebug($"GetFileAsync (HTTP): Correlation Id = {correlationId}, Uri = {request.Uri}, Status code on HEADER retrieval = {responseInternal.StatusCode} (Success = 200-299), CFID = {ExtractCFID(responseInternal)}");

                    // A non-success status skips the download and the response is returned
                    // unchanged; EnsureSuccessStatusCode after the policy then turns it into an
                    // HttpRequestException.
                    if (responseInternal.IsSuccessStatusCode)
                    {
                        (S3HashingAlgorithm algo, string remoteHash) = ExtractHash(responseInternal);
                        // With no hash header, a HEAD request to the same URI checks whether the
                        // object does carry one. If it does, this attempt fails rather than
                        // treating the missing header as "no hash". Only when the HEAD also shows
                        // no hash does the download fall back to the length check.
                        if (algo == S3HashingAlgorithm.None)
                        {
                            if (await CheckIfHashExistsInS3(request.Uri).ConfigureAwait(false))
                            {
                                // throw an exception so the retry will be retriggered (against cloudfront)
                                throw new AmazonS3Exception("Hash exists in S3 but wasn't sent to us, should trigger retry");
                            }
                            _logger.LogInformation("GetFileAsync (HTTP): Correlation Id = {0}, No remote hash supplied.  Will compare content-length header on download.", correlationId);
                        }
                        _logger.LogDebug($"GetFileAsync (HTTP): CorrelationId = {correlationId}, Downloading to {filePath}");
                        // The target directory is created first, and File.Create truncates any
                        // existing file, so a repeated attempt overwrites content written by an
                        // earlier one.
                        FileInfo fileInfo = new FileInfo(filePath);
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                        using (FileStream fs = File.Create(filePath))
                        {
                            await responseInternal.Content.CopyToAsync(fs).ConfigureAwait(false);
                        }

                        //computing and comparing the hashes of the local file and the remote file, if they differ, the download will be retried.
                        if(algo != S3HashingAlgorithm.None)
                        {
                            // The written file is hashed with the algorithm the header named, MD5
                            // or SHA256, and compared with the header value as plain strings.
                            string localHash = ComputeFileHash(algo, filePath);
                            if(localHash != remoteHash)
                            {
                                // if it mismatched twice and generated the exact same wrong one, there's something really bad going on
                                if(lastHash != null && lastHash == localHash)
                                {
                                    // Example: the remote hash is R and the first attempt yields
                                    // local hash L, which is stored before the attempt fails. If
                                    // the next attempt yields L again, the download stops with a
                                    // 500 status exception. A different value, L2, just replaces
                                    // lastHash and fails that attempt again.
                                    _logger.LogWarning($"GetFileAsync (HTTP): CorrelationId = {correlationId}, The file may not have been uploaded properly, the hash was calculated twice and yielded the same value which did not match the remote hash.");
                                    throw Exceptions.HttpRequestStatus(HttpStatusCode.InternalServerError);
                                }

                                lastHash = localHash;
                                throw new AmazonS3Exception("Hash doesn't match repeatedly. Content is different every time.");
                            }
                        }
                        else
                        {
                            // With no hash available, the file length must equal the
                            // Content-Length header. ValidateContentLength also fails when that
                            // header is missing or is 0 or 1.
                            FileInfo fi = new FileInfo(filePath);
                            if (!ValidateContentLength(responseInternal, fi.Length))
                            {
                                throw new AmazonS3Exception("Content length does not match file size");                                
                            }
                        }
                        
                    }
                    // Returned on success and on a non-success status alike; only thrown
                    // exceptions reach the retry policy.
                    return responseInternal;
                }, cancellationToken).ConfigureAwait(false);
                // A cancellation noticed here throws OperationCanceledException, which reaches the
                // general handler below and deletes the finished file.
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                // An HttpRequestException is caught here first, so the delete-and-rethrow handler
                // below does not run for it.
                string msg = $"GetFileAsync (HTTP): CorrelationId = {correlationId}, CFID = {cfId}, HTTP Request Exception Error encountered.";
                _logger.LogError(ex, msg);
                // if no response exists, it wasn't an actual status exception, just rethrow
                if(response == null)
                {
                    throw;
                }

                // if response exists, it was a StatusCode exception, convert it
                throw Exceptions.HttpRequestStatus(response.StatusCode);
            }
            catch (Exception ex)
            {
                // Every other failure removes whatever was written to filePath and rethrows the
                // original exception. This includes a hash or length mismatch that is still
                // failing when the policy stops, and cancellation.
                string msg = $"GetFileAsync (HTTP): CorrelationId = {correlationId}, CFID = {cfId}, Download Unsuccessful, deleting target file.";
                _logger.LogWarning(ex, msg);

                // A failed delete is only logged, so the original exception still reaches the
                // caller.
                try
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch (Exception)
                {
                    _logger.LogWarning($"GetFileAsync (HTTP): CorrelationId = {correlationId}, CFID = {cfId}, Download unsuccesful, deleting target file unsuccessful");
                }

                throw;
            }
        }
     
        /// <summary>
        /// Sends a HEAD to the URI and reports whether its headers name an MD5 or SHA256 hash. A
        /// non-success status throws a status exception, which fails the calling attempt.
        /// </summary>
        private async Task<bool> CheckIfHashExistsInS3(Uri uri)
        {
            // SendWithRetryAsync takes a factory rather than a single message because an
            // HttpRequestMessage can be sent only once, so each try needs a new instance.
            HttpResponseMessage response = await _client.SendWithRetryAsync(() => new HttpRequestMessage()
            {
                Method = HttpMethod.Head,
                RequestUri = uri
            }).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return ExtractHash(response).Item1 != S3HashingAlgorithm.None;
            }

            throw Exceptions.HttpRequestStatus(response.StatusCode);
        }

        /// <summary>
        /// Opens the file read-only and hashes it with the algorithm taken from the response
        /// header; the file stream is closed before the caller compares the result.
        /// </summary>
        private string ComputeFileHash(S3HashingAlgorithm hashingAlgorithm, string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
                return _hasher.Hash(fs, hashingAlgorithm);
        }

        /// <summary>
        /// Gets the model data from S3 as a stream.
        /// </summary>
        /// <param name="request">The data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing the stream.</returns>
        public async Task<Stream> GetStreamAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig);
            string bucket = GetBucketName(request);
            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

            _logger.LogDebug($"GetStreamAsync (AWSSDK): ProjectId = {request.ProjectId}, ModelId = {request.ModelId}, Key = {request.Key}, Bucket = {bucket}");
            // The returned stream reads the object from S3 as the caller consumes it; disposing it
            // is left to the caller.
            return await transfer.OpenStreamAsync(bucket, key, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the model data from an HTTP target as a stream.
        /// </summary>
        /// <param name="request">The data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing the stream.</returns>
        public async Task<Stream> GetStreamAsync(IGetDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            Guid correlationId = Guid.NewGuid();
            _logger.LogDebug($"GetStreamAsync (AWSSDK) CorrelationId = {correlationId}: Uri = {request.Uri}");
            HttpResponseMessage response = null;
            try
            {
                _logger.LogDebug($"GetStreamAsync (AWSSDK) CorrelationId = {correlationId}: Attempting to get headers");
                RetryOptions retryOptions = _s3ClientFactory.GetDefaultExponentialRetryOptions();
                // Reads only the headers here, using the factory's retry options, so the caller
                // gets the body as a live stream rather than a buffered copy.
                response = await _client.GetWithRetryAsync(retryOptions, request.Uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                _logger.LogDebug($"GetStreamAsync (AWSSDK) CorrelationId = {correlationId}: Header-get status code = {response.StatusCode}");
                // A cancellation noticed after the headers arrive throws
                // OperationCanceledException, which the HttpRequestException handler below does
                // not catch.
                cancellationToken.ThrowIfCancellationRequested();

                response.EnsureSuccessStatusCode();
                _logger.LogDebug($"GetStreamAsync (AWSSDK) CorrelationId = {correlationId}: Downloading content");
                // The response is not disposed here because the returned content stream belongs to
                // it. No hash or length check is made on this path.
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                string message = $"GetStreamASync (AWSSDK) CorrelationId = {correlationId}, hash does not agree on download after many retries.  Please investigate possible network error";
                _logger.LogError(ex, message);
                // A response that came back is a status failure, converted like the other downloads.
                if (response != null)
                {
                    throw Exceptions.HttpRequestStatus(response.StatusCode);
                }
                // With no response at all, the failure becomes a BadGateway status exception.
                throw new HttpRequestStatusException(HttpStatusCode.BadGateway, "hash does not agree on download after many retries.  Please investigate possible network error");
            }
        }

        /// <summary>
        /// Gets the model message result from S3 as a string.
        /// </summary>
        /// <param name="request">The message result get request</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing the result in string.</returns>
        public async Task<string> GetMessageResultAsync(IGetMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            Guid correlationId = Guid.NewGuid();
            _logger.LogDebug($"GetMessageResultAsync (CorrelationId = {correlationId}): KeyPath = {request.KeyPath}, RequestId = {request.RequestId}");
            // Lines are collected with AppendLine, so every line, the last one included, ends with
            // Environment.NewLine whatever line breaks the stored text used. For example, a\r\nb
            // comes back as a, newline, b, newline, and an empty object gives an empty string.
            StringBuilder result = new StringBuilder();
            try
            {
                IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
                using (ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig))
                {
                    string bucket = GetBucketName(request);
                    string key = CreateMessageKey(request.KeyPath);
                    _logger.LogDebug($"GetMessageResultAsync (CorrelationId = {correlationId}): Retrieving stream from S3 Bucket = {bucket}, Key = {key}");
                    // The S3 stream and its reader are disposed before the transfer utility.
                    using (Stream stream = await transfer.OpenStreamAsync(bucket, key, cancellationToken).ConfigureAwait(false))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            result.AppendLine(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $"GetMessageResultAsync (CorrelationId = {correlationId}): ";
                _logger.LogError(ex, message);
                // Any failure, cancellation included, is logged with the correlation ID and
                // replaced by a 500 status exception, so the original exception type is not passed
                // on.
                throw new HttpRequestStatusException(HttpStatusCode.InternalServerError, "An error occured retrieving message result from S3.");
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the size of the model data in S3.
        /// </summary>
        /// <param name="request">The data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing the size, or 0 if it could not be retrieved.</returns>
        public async Task<long> GetFileSizeAsync(IGetPublishModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            string key = CreateKey(request.ModelId, request.Key);
            string bucket = GetBucketName(request);

            try
            {
                // A metadata request reads the object's Content-Length without downloading the
                // body.
                GetObjectMetadataResponse response =
                    await
                        s3Client.GetObjectMetadataAsync(new GetObjectMetadataRequest() { BucketName = bucket, Key = key },
                            cancellationToken).ConfigureAwait(false);
                return response.ContentLength;
            }
            catch (Exception e)
            {
                // Every exception, including a missing object or a cancellation, is logged by
                // message only and swallowed.
                _logger.LogError("Failed to get file size:" + e.Message);
            }

            // 0 is returned for any failure, so the value alone does not tell a failed lookup from
            // an empty object.
            return 0;
        }

        /// <summary>
        /// Gets the size of the model data in S3.
        /// </summary>
        /// <param name="request">The data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing the size, or 0 if it could not be retrieved.</returns>
        public async Task<long> GetFileSizeAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            // Same as the publish overload above, except that the key includes the project ID.
            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);
            string bucket = GetBucketName(request);

            try
            {
                GetObjectMetadataResponse response =
                    await
                        s3Client.GetObjectMetadataAsync(new GetObjectMetadataRequest() { BucketName = bucket, Key = key },
                            cancellationToken).ConfigureAwait(false);
                return response.ContentLength;
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to get file size:" + e.Message);   
            }

            return 0;
        }
        /// <summary>
        /// Puts a file into S3 storage.
        /// </summary>
        /// <param name="request">The model data request.</param>
        /// <param name="filePath">The name of the file.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The put task of the file to S3 storage.</returns>
        public async Task PutFileAsync(IPutModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

            // The request's metadata goes into the PutDataRequest constructor, and Key is set to
            // the full three-part S3 key that the generic overload uploads under.
            PutDataRequest putRequest = new PutDataRequest(request.Metadata)
            {
                Key = key,
                ContentType = request.ContentType
            };

            await PutFileAsync(putRequest, filePath, cancellationToken).ConfigureAwait(false);
        }

        public async Task PutFileAsync(IPutPublishModelDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            // Publish uploads use the two-part key without the project ID, matching the publish
            // GetFileAsync and GetFileSizeAsync overloads.
            string key = CreateKey(request.ModelId, request.Key);

            PutDataRequest putRequest = new PutDataRequest(request.Metadata)
            {
                Key = key,
                ContentType = request.ContentType
            };

            await PutFileAsync(putRequest, filePath, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Puts a file into S3 storage.
        /// </summary>
        /// <param name="request">The put model data request.</param>
        /// <param name="filePath">The name of the file.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The put task of the file to S3 storage.</returns>
        public async Task PutFileAsync(IPutDataRequest request, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            // A file upload passes a null stream, so PutDataAsync and ApplyHash work from
            // filePath.
            await PutDataAsync(request, null, filePath, cancellationToken).ConfigureAwait(false);
        }

        public async Task PutStreamAsync(IPutModelDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            string key = CreateKey(request.ProjectId, request.ModelId, request.Key);

            PutDataRequest putRequest = new PutDataRequest(request.Metadata)
            {
                Key = key,
                ContentType = request.ContentType
            };

            await PutStreamAsync(putRequest, stream, cancellationToken).ConfigureAwait(false);
        }

        public async Task PutStreamAsync(IPutDataRequest request, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsNull(stream, nameof(stream));

            // A stream upload passes a null file path; the stream itself is both hashed and
            // uploaded.
            await PutDataAsync(request, stream, null, cancellationToken).ConfigureAwait(false);
        }

        public async Task PutMessageResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            await PutResultAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete a data in S3 storage.
        /// </summary>
        /// <param name="request">The delete model data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The delete task in S3 storage.</returns>
        public async Task DeleteStreamAsync(IDeleteModelDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);

            _logger.LogDebug($"DeleteStreamAsync (AWSSDK): ProjectId = {request.ProjectId}, ModelId = {request.ModelId}, Key = {request.Key}");
            // Client creation and a synchronous wait on DeleteObjectAsync run inside a task
            // started by Task.Factory.StartNew. A token already cancelled before that task starts
            // cancels it without any call to S3.
            await Task.Factory.StartNew(() =>
            {
                IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
                string bucket = GetBucketName(request);
                string key = CreateKey(request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                s3Client.DeleteObjectAsync(bucket, key, cancellationToken).GetAwaiter().GetResult();
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes a data in S3 storage.
        /// </summary>
        /// <param name="request">The delete model data request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The delete task in S3 storage.</returns>
        public async Task DeleteStreamAsync(IDeleteDataRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            Guid correlationId = Guid.NewGuid();
            _logger.LogDebug($"DeleteStreamAsync (HTTP), CorrelationId = {correlationId}: Uri = {request.Uri}");

            HttpResponseMessage response = null;
            try
            {
                // The URI is deleted through _client's retrying extension. A non-success status
                // becomes a status exception in the handler below.
                response = await _client.DeleteWithRetryAsync(request.Uri, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                string msg = $"DeleteStramAsync (HTTP), CorrelationId = {correlationId}";
                _logger.LogError(ex, msg);
                // if no response exists, it wasn't an actual status exception, just rethrow
                if (response != null)
                {
                    throw Exceptions.HttpRequestStatus(response.StatusCode);
                }
                throw;
            }
        }

        /// <summary>
        /// Overloaded Put Data method.
        /// </summary>
        /// <param name="request">The put model data request.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The put task.</returns>
        private async Task PutDataAsync(IPutDataRequest request, Stream stream, string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guid correlationId = Guid.NewGuid();
            _logger.LogDebug($"PutDataASync (AWSSDK), CorrelationId = {correlationId}: Key = {request.Key}, ContentType = {request.ContentType}");
            // Each public caller sets exactly one of stream and filePath; the other stays null in
            // the upload request.
            IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
            ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig);

            // Every upload asks S3 for AES256 server-side encryption. The bucket comes from the
            // request's DataLocation metadata, or else the configured region bucket.
            TransferUtilityUploadRequest transferRequest =
                new TransferUtilityUploadRequest
                {
                    BucketName = GetBucketName(request),
                    ContentType = request.ContentType,
                    FilePath = filePath,
                    InputStream = stream,
                    Key = request.Key,
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
                };

            // The hash is added to the object's metadata before the first upload, so every retry
            // sends the same value.
            ApplyHash(correlationId, ref transferRequest);

            _logger.LogDebug($"Uploading data to S3 bucket:{transferRequest.BucketName}");
            try
            {
                // Retries use the factory's backoff with S3HashErrorDetectionStrategy, which
                // decides which upload failures are tried again; each try reuses the same upload
                // request object.
                await GetDefaultRetryPolicy().ExecuteAsync(async () =>
                    {
                        await transfer.UploadAsync(transferRequest, cancellationToken).ConfigureAwait(false);
                    }, cancellationToken).ConfigureAwait(false);
            }
            // I realize we should catch the AmazonS3Exception in GetDefaultRetryPolicy, but the policy is used
            // against the HttpClient in many uses of the S3DataStorage class, so it's better to catch and handle it here.
            catch (AmazonS3Exception ex)
            {
                string msg = $"PutDataAsync (AWSSDK), CorrelationId = {correlationId}";
                _logger.LogError(ex, msg);
                // An AmazonS3Exception still thrown when the retries end is logged with the
                // correlation ID and turned into a BadGateway status exception; other exceptions
                // pass through unchanged.
                throw new HttpRequestStatusException(HttpStatusCode.BadGateway, ($"MD5 digest does not agree on upload after many retries.  Please investigate possible network error"));
            }
        }

        private async Task PutResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guid correlationId = Guid.NewGuid();
            _logger.LogDebug($"PutResultASync (AWSSDK), CorrelationId = {correlationId}: request = {request.ToString()}");
            try
            {
   
                IAmazonS3 s3Client = _s3ClientFactory.CreateS3Client(request);
                using (ITransferUtility transfer = _s3ClientFactory.CreateTransferUtility(s3Client, _transferConfig))
                {
                    // The JSON is encoded as UTF-8 into a memory stream that this method owns and
                    // disposes after the upload.
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(request.Json)))
                    {
                        string bucket = GetBucketName(request);
                        string key = CreateMessageKey(request.KeyPath);
                        // AutoCloseStream = false keeps the memory stream open for another try
                        // after a failed upload. AutoResetStreamPosition = true makes the SDK
                        // rewind it to the start before uploading, which matters because ApplyHash
                        // has already handed it to the hasher.
                        TransferUtilityUploadRequest transferRequest =
                            new TransferUtilityUploadRequest
                            {
                                AutoCloseStream = false,
                                AutoResetStreamPosition = true,
                                BucketName = bucket,
                                ContentType = "application/json",
                                InputStream = stream,
                                Key = key,
                                ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
                            };

                        ApplyHash(correlationId, ref transferRequest);
                        _logger.LogDebug($"Uploading message result to S3 bucket:{transferRequest.BucketName}"); 
                        await GetDefaultRetryPolicy().ExecuteAsync(async () =>
                        {
                            await transfer.UploadAsync(transferRequest, cancellationToken).ConfigureAwait(false);  
                        }, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = $"PutResultASync (AWSSDK), CorrelationId = {correlationId}:  An error occurred uploading message result to S3.";
                _logger.LogError(ex, msg);
                // Every failure here, whether hashing, upload or cancellation, becomes a 500
                // status exception carrying the logged message.
                throw new HttpRequestStatusException(HttpStatusCode.InternalServerError, msg);
            }
        }

        /// <summary>
        /// Builds a new policy on each call from the factory's current default options. Unlike the
        /// HTTP GetFileAsync policy, it detects transient errors with S3HashErrorDetectionStrategy.
        /// </summary>
        private RetryPolicy GetDefaultRetryPolicy()
        {
            RetryOptions options = _s3ClientFactory.GetDefaultExponentialRetryOptions();
            RetryStrategy retryStrategy = new ExponentialBackoff(
                null,
                options.RetryCount,
                options.MinBackoff,
                options.MaxBackoff,
                options.Backoff,
                options.FirstFastRetry);
            return new RetryPolicy(
                new S3HashErrorDetectionStrategy(), 
                retryStrategy);
        }

        /// <summary>
        /// Exposes the shared static array checked by the URI-based methods.
        /// </summary>
        public string[] SupportedSchemes => _supportedSchemes;

        #region Private helpers

        /// <summary>
        ///  A convenience method for getting the bucket name from the request or a configuration file.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The bucket name to use.</returns>
        private string GetBucketName(IRequest request)
        {
            string bucketName;
            // A DataLocation metadata tag on the request overrides the configured bucket, so a
            // single instance can reach more than one bucket.
            if (MetadataTags.TryGetValue(request, "DataLocation", out bucketName))
            {
                return bucketName;
            }

            return StorageConfiguration.Section.S3.Region.BucketName; // use region bucket name by default
        }

        private TransferUtilityConfig CreateTransferUtilityConfig()
        {
            S3UploadElement s3Upload = StorageConfiguration.Section.S3.Upload;
            TransferUtilityConfig transferUtilityConfig = new TransferUtilityConfig();
            // Each non-zero upload setting overrides the SDK default, and 0 keeps it. The result
            // is built once per instance and shared by every TransferUtility it creates, including
            // those used for downloads.
            if (s3Upload.ConcurrentRequests != 0)
            {
                transferUtilityConfig.ConcurrentServiceRequests = s3Upload.ConcurrentRequests;
            }

            if (s3Upload.MinSizeBeforePartUpload != 0L)
            {
                transferUtilityConfig.MinSizeBeforePartUpload = s3Upload.MinSizeBeforePartUpload;
            }
            return transferUtilityConfig;
        }

        private (S3HashingAlgorithm, string) ExtractHash(HttpResponseMessage response)
        {
            // MD5 is checked first, so a response carrying both headers is verified with MD5; only
            // the first value of the header is used.
            if (response.Headers.TryGetValues(StreamHasher.MD5HeaderName, out IEnumerable<string> md5Values))
            {
                return (S3HashingAlgorithm.MD5, md5Values.FirstOrDefault());
            }
            if (response.Headers.TryGetValues(StreamHasher.SHA256HeaderName, out IEnumerable<string> sha256Values))
            {
                return (S3HashingAlgorithm.SHA256, sha256Values.FirstOrDefault());
            }
            // No hash header yields None with an empty hash, and callers test only the algorithm
            // to decide that no hash was sent.
            return (S3HashingAlgorithm.None, string.Empty);
        }

        private const string CloudfrontId = "X-Amz-Cf-Id";
        /// <summary>
        /// Returns the first X-Amz-Cf-Id value for logging, or an empty string when the response
        /// has none.
        /// </summary>
        private string ExtractCFID (HttpResponseMessage response)
        {
            string cfId = "";
            if (response.Headers.TryGetValues(CloudfrontId, out IEnumerable<string> cfidValues))
            {
                cfId = cfidValues.FirstOrDefault();
            }
            return cfId;
        }

        private bool ValidateContentLength (HttpResponseMessage response, long length)
        {
            // True only when Content-Length is present, greater than 1 and equal to the file
            // length. For example, a 1000 header with a 1000-byte file passes; a missing header, a
            // header of 0 or 1, or a 999-byte file fails.
            if(response.Content.Headers.ContentLength.HasValue && (response.Content.Headers.ContentLength > 1 && response.Content.Headers.ContentLength == length))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a hash of the source data and add it to the request metadata.  If the input stream exists, use it instead of the file path.
        /// </summary>
        /// <param name="correlationId">The correlation id used for logging.</param>
        /// <param name="transferRequest">The upload request.</param>
        private void ApplyHash(Guid correlationId, ref TransferUtilityUploadRequest transferRequest)
        {
            // The metadata key is the hasher's own header name, and the value is computed with its
            // default algorithm.
            var hashHeader = _hasher.HeaderName;
            
            try
            {
                string hash = string.Empty;
                // A stream takes precedence over a file path; with neither set, the metadata entry
                // is still added, with an empty value.
                if (transferRequest.InputStream != null)
                {
                    hash = _hasher.HashDefault(transferRequest.InputStream);

                }
                else if (transferRequest.FilePath != null)
                { 
                    using (FileStream fs = File.OpenRead(transferRequest.FilePath))
                        hash = _hasher.HashDefault(fs);
                    
                }

                transferRequest.Metadata.Add(hashHeader, hash);
                _logger.Log(LogLevel.Debug, $"ApplyHash: Correlation Id {correlationId} Hash {hash} Algorithm {hashHeader}");
                return;
            }
            catch (Exception ex)
            {
                string msg = $"ApplyHash: Correlation Id {correlationId} Algorithm {hashHeader}";
                _logger.LogError(ex, msg);
                // Errors are logged with the correlation ID and rethrown unchanged, so the upload
                // does not start without its hash.
                throw;
            }
        }

        #region private members
        /// <summary>
        /// Built once in the constructor by CreateTransferUtilityConfig and passed to every
        /// CreateTransferUtility call.
        /// </summary>
        private readonly TransferUtilityConfig _transferConfig;
        /// <summary>
        /// Source of every S3 client, transfer utility and set of retry options this class uses.
        /// </summary>
        private readonly IS3ClientFactory _s3ClientFactory;
        /// <summary>
        /// Computes the upload hash in ApplyHash and the download check hash in ComputeFileHash.
        /// </summary>
        private readonly IStreamHasher _hasher;

        #endregion
        #endregion
    }
}
