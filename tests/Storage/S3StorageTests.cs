/*
 * Runs the shared StorageJobs against the S3 provider and adds checks that only apply to it: hash
 * checking on download, status codes for missing keys and failed requests, store errors on delete,
 * and retries. One static client made by S3ClientFactory creates the bucket once per process and
 * signs the URLs that UriOf hands out. The retry test builds its own S3DataStorage with short
 * retry waits and aims it at a local port to count the exact number of attempts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.Logging;
using Autodesk.RevitServer.Storage.S3;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests.Storage
{
    /// <summary>Runs against moto's S3 server on 127.0.0.1:5005 (test.sh starts it), as tests/App.config sets.</summary>
    public class S3StorageTests : StorageJobs
    {
        private const string Bucket = "revitserver-storage";
        /// <summary>
        /// Shared by every test and by the static constructor; an empty GetDataRequest is enough
        /// for the factory to build a client.
        /// </summary>
        private static readonly IAmazonS3 Client = new S3ClientFactory().CreateS3Client(new GetDataRequest());

        static S3StorageTests()
        {
            try
            {
                // Blocks on the async call because a static constructor cannot await; it runs
                // once, before the first test.
                Client.PutBucketAsync(Bucket).GetAwaiter().GetResult();
            }
            catch (AmazonS3Exception)
            {
                // already there
            }
        }

        public S3StorageTests() : base("S3")
        {
        }

        /// <summary>
        /// Presigns the key for the named verb, parsed by name into HttpVerb, so "GET" and "DELETE"
        /// from StorageJobs both work; plain HTTP matches the local server, and the URL stays valid
        /// for five minutes.
        /// </summary>
        protected override Uri UriOf(string key, string verb = "GET") => new Uri(Client.GetPreSignedURL(new GetPreSignedUrlRequest
        {
            BucketName = Bucket, Key = key, Verb = (HttpVerb)Enum.Parse(typeof(HttpVerb), verb), Protocol = Protocol.HTTP, Expires = DateTime.UtcNow.AddMinutes(5)
        }));

        [Fact]
        public async Task GetByUriRefusesContentWhoseHashDiffersAndDeletesTheFile()
        {
            var put = new PutObjectRequest { BucketName = Bucket, Key = ModelKey("tampered"), ContentBody = "tampered" };
            // The MD5 header is set to a fixed value instead of one computed from the body, so the
            // download's hash check must fail.
            put.Metadata.Add(StreamHasher.MD5HeaderName, "bm90IHRoZSBoYXNoIG9mIGl0IQ==");
            await Client.PutObjectAsync(put);
            var target = TempFile();

            var error = await Assert.ThrowsAsync<AmazonS3Exception>(() => Storage.GetFileAsync(new GetDataRequest { Uri = UriOf(ModelKey("tampered")) }, target));
            Assert.False(File.Exists(target));
            // The partly written file is deleted, and a warning carrying that same exception
            // instance is logged.
            Assert.Contains(Logger.Entries, e => e.Level == LogLevel.Warning && e.Exception == error);
        }

        [Fact]
        public async Task GetStreamByUriOfAMissingKeyReportsNotFound()
        {
            // A URI download of an absent key surfaces as HttpRequestStatusException with
            // NotFound, not as an S3 exception.
            var missing = await Assert.ThrowsAsync<HttpRequestStatusException>(() => Storage.GetStreamAsync(new GetDataRequest { Uri = UriOf(ModelKey("missing")) }));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }

        [Fact]
        public async Task DeleteModelDataReportsTheStoresError()
        {
            var delete = new DeleteModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = "gone" };
            // DataLocation points the delete at a bucket that does not exist, and the store's
            // AmazonS3Exception is passed through.
            delete.Metadata[MetadataTags.DataLocation] = "no-such-bucket";
            await Assert.ThrowsAsync<AmazonS3Exception>(() => Storage.DeleteStreamAsync(delete));
        }

        /// <summary>The default retry options, with short waits.</summary>
        private class QuickRetries : S3ClientFactory, IS3ClientFactory
        {
            /// <summary>
            /// Listing IS3ClientFactory again on this class makes calls through that interface
            /// reach this hiding method instead of the base one.
            /// </summary>
            public new RetryOptions GetDefaultExponentialRetryOptions() =>
                new RetryOptions(2, TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(10));
        }

        [Fact]
        public async Task GetByUriRetriesAServerErrorOrALostConnectionThenGivesUp()
        {
            var storage = new S3DataStorage(new QuickRetries(), new StreamHasher(S3HashingAlgorithm.MD5), Logger, new RevitStorageClientEventBuilder());
            // Binding to port 0 picks a free port, and stopping the probe right away leaves
            // nothing listening there, so the first request is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var request = new GetDataRequest { Uri = new Uri($"http://127.0.0.1:{port}/model") };

            var refused = await Assert.ThrowsAsync<HttpRequestStatusException>(() => storage.GetStreamAsync(request));
            // A refused connection is reported as BadGateway.
            Assert.Equal(HttpStatusCode.BadGateway, refused.StatusCode);

            int hits = 0;
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                var serving = Task.Run(() =>
                {
                    // Answers every request with 500 and counts it; when the using block disposes
                    // the listener, GetContext throws and the loop ends.
                    while (server.IsListening)
                    {
                        try
                        {
                            var context = server.GetContext();
                            Interlocked.Increment(ref hits);
                            context.Response.StatusCode = 500;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                });
                // After every attempt ends in 500, the last status is the one reported.
                var failed = await Assert.ThrowsAsync<HttpRequestStatusException>(() => storage.GetStreamAsync(request));
                Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            }
            // Read after the listener is closed: one call under QuickRetries' options must reach
            // the server three times.
            Assert.Equal(3, hits);
        }
    }
}
