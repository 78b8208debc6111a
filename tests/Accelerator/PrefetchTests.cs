/*
 * Checks the accelerator's prefetching end to end. Each test writes model versions into a server
 * folder, hosts ModelServer over it in this process, starts the program pointed at that server and
 * sends an OpenModel activity. Progress is watched through the model's .ver file under Root, one
 * line per recorded version, and through pac.log. Both are polled with deadlines, because
 * activities are one-way. xUnit makes a new instance per test, so each test gets its own server
 * folder and model guid, and Dispose closes the host, the S3 front and that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Client.Accelerator.Core;
using Xunit;

namespace Tests.Accelerator
{
    /// <summary>
    /// The accelerator's prefetching: the program, fed OpenModel activities, keeps its cache of a
    /// model in step with the model-server stand-in (hosted here, over a folder of versions).
    /// </summary>
    public sealed class PrefetchTests : IDisposable
    {
        private readonly string server = Path.Combine(Path.GetTempPath(), "acc-srv-" + Guid.NewGuid().ToString("N"));
        private readonly string model = Guid.NewGuid().ToString();
        private ServiceHost host;
        private HttpListener front;

        private string AddVersion(int number, string file, string text)
        {
            var episode = Guid.NewGuid().ToString();
            // The folder name <number>_<episode> is the form that ModelServer's Versions parses. A
            // guid's text holds no underscore, so the split yields exactly two parts.
            var folder = Directory.CreateDirectory(Path.Combine(server, model, number + "_" + episode)).FullName;
            File.WriteAllText(Path.Combine(folder, file), text);
            // Tests pass this episode to GetStream and look for it in the .ver lines.
            return episode;
        }

        /// <summary>Starts the model server (file URIs, or S3 URLs presigned by test.sh's S3 server) and the program.</summary>
        private AcceleratorProcess Start(out IPacService pac, string user = "user1", string pollSec = "60", string s3 = null)
        {
            var node = "127.0.0.1:" + FreePort();
            // Given s3, the model server hands out presigned URLs for the bucket
            // "accelerator-models" instead of file URIs.
            host = ModelServer.ModelServer.Start(s3 != null ? new ModelServer.ModelServer(server, s3, "accelerator-models")
                                                            : new ModelServer.ModelServer(server), node);
            // PollFrequencySec "60" is the lowest value the program keeps, since smaller values
            // are raised to 60, so new versions show up within about a minute.
            var acc = new AcceleratorProcess(new Dictionary<string, string> { { "TargetNode", node }, { "LoginUserId", user }, { "PollFrequencySec", pollSec } });
            pac = acc.StartAndConnect();
            return acc;
        }

        private static int FreePort()
        {
            // The same free-port trick as in AcceleratorProcess: the port is released before the
            // server binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// An S3 front on 127.0.0.1 for the model server: it answers 403 to a key's first GET and to every GET of a
        /// key ending in "bad.dat" (each such key goes into <paramref name="forbidden"/>), and forwards the rest to
        /// test.sh's S3 server.
        /// </summary>
        private string StartS3Front(List<string> forbidden)
        {
            var url = "http://127.0.0.1:" + FreePort() + "/";
            front = new HttpListener();
            front.Prefixes.Add(url);
            front.Start();
            Task.Run(async () =>
            {
                using (var s3 = new HttpClient())
                {
                    while (front.IsListening)
                    {
                        var context = await front.GetContextAsync();
                        var request = context.Request;
                        // A GET is refused with 403 when its path ends in bad.dat or is not yet in
                        // forbidden. Recording the path lets a key's second GET through, while
                        // bad.dat keys are refused and recorded on every try. Other methods always
                        // pass, including the model server's own uploads.
                        if (request.HttpMethod == "GET" && (request.Url.AbsolutePath.EndsWith("bad.dat") || !forbidden.Contains(request.Url.AbsolutePath)))
                        {
                            forbidden.Add(request.Url.AbsolutePath);
                            context.Response.StatusCode = 403;
                            context.Response.Close();
                            continue;
                        }
                        // RawUrl keeps the query string, which carries the presigned signature.
                        var forward = new HttpRequestMessage(new HttpMethod(request.HttpMethod), "http://127.0.0.1:5005" + request.RawUrl);
                        var body = new MemoryStream();
                        request.InputStream.CopyTo(body);
                        // A request without a body is forwarded with no content.
                        forward.Content = request.HasEntityBody ? new ByteArrayContent(body.ToArray()) : null;
                        // Restricted headers such as Host are left for HttpClient to set. A header
                        // the request object refuses, such as Content-Type, is tried on the
                        // content instead.
                        foreach (var name in request.Headers.AllKeys.Where(n => !WebHeaderCollection.IsRestricted(n)))
                        {
                            if (!forward.Headers.TryAddWithoutValidation(name, request.Headers[name]))
                                forward.Content?.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                        }
                        using (var answer = await s3.SendAsync(forward))
                        {
                            context.Response.StatusCode = (int)answer.StatusCode;
                            // Restricted response headers are skipped because the listener
                            // response does not take them through Headers. Multi-valued headers
                            // are joined with commas.
                            foreach (var header in answer.Headers.Concat(answer.Content.Headers).Where(h => !WebHeaderCollection.IsRestricted(h.Key, true)))
                                context.Response.Headers[header.Key] = string.Join(",", header.Value);
                            var bytes = await answer.Content.ReadAsByteArrayAsync();
                            // Falls back to the byte count when the S3 answer gives no
                            // Content-Length.
                            context.Response.ContentLength64 = answer.Content.Headers.ContentLength ?? bytes.Length;
                            context.Response.Close(bytes, false);
                        }
                    }
                }
            });
            return url;
        }

        private void Open(IPacService pac)
        {
            // Only the model guid stays fixed from call to call; the two trailing guids are new
            // each time.
            pac.SendActivity("OpenModel", "project:" + model + ":1:0:" + Guid.NewGuid() + ":" + Guid.NewGuid() + ":Read");
        }

        private static string[] Recorded(AcceleratorProcess acc, string model)
        {
            var file = Path.Combine(acc.Root, model, model + ".ver");
            // A .ver that does not exist yet reads as no recorded versions, and blank lines are
            // dropped.
            return File.Exists(file) ? AcceleratorProcess.ReadShared(file).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        }

        private static bool Until(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked again after each 300 ms sleep. The method returns false
            // only when the deadline has passed with the condition still false.
            while (!condition())
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(300);
            }
            return true;
        }

        [Fact]
        public void OpenModelFetchesEveryVersionAndGetStreamServesIt()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            var e2 = AddVersion(2, "a.dat", "two");
            using (var acc = Start(out var pac))
            {
                Open(pac);
                // Two lines in .ver mean both versions were fetched. Their resources are then
                // asked for as episode/file.
                Assert.True(Until(() => Recorded(acc, model).Length == 2));
                Assert.Equal("one", AcceleratorProcess.Read(pac.GetStream(model, e1, e1 + "/a.dat")));
                Assert.Equal("two", AcceleratorProcess.Read(pac.GetStream(model, e2, e2 + "/a.dat")));
            }
        }

        [Fact]
        public void ANewVersionIsFetchedOnTheNextPollAndNothingTwice()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            using (var acc = Start(out var pac))
            {
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 1));
                // The cached copy sits at Root/<model>/<episode>/a.dat. Its write time is kept to
                // prove at the end that version 1 is never downloaded again.
                var first = Path.Combine(acc.Root, model, e1, "a.dat");
                var written = File.GetLastWriteTimeUtc(first);
                Assert.Equal("one", AcceleratorProcess.Read(pac.GetStream(model, e1, e1 + "/a.dat")));
                // One hit and one miss, which the analytics check below expects as CacheHit 1 and
                // CacheMiss 1.
                Assert.Equal("", AcceleratorProcess.Read(pac.GetStream(model, e1, "missing")));
                var e2 = AddVersion(2, "b.dat", "two");

                // Allows 90 s: one 60 s poll interval plus time for the fetch.
                Assert.True(Until(() => Recorded(acc, model).Length == 2, 90));
                // The first trim tick (60 s after the start) writes the window's cache statistics.
                var analytics = Path.Combine(acc.Root, "Logs", "pacAnalytics.log");
                Assert.True(Until(() => File.Exists(analytics) && AcceleratorProcess.ReadShared(analytics).Contains("CacheHit")));
                // The file is parsed as a single JSON object after a byte-order mark and newlines
                // are trimmed from its ends.
                var stats = Newtonsoft.Json.Linq.JObject.Parse(AcceleratorProcess.ReadShared(analytics).Trim('\uFEFF', '\n'));
                Assert.Equal(1.0, (double)stats["CacheHit"]);
                Assert.Equal(1.0, (double)stats["CacheMiss"]);
                Assert.InRange((double)stats["CacheHitRate"], 0.5, 1.0);
                Assert.Equal("two", AcceleratorProcess.Read(pac.GetStream(model, e2, e2 + "/b.dat")));
                Assert.Equal(written, File.GetLastWriteTimeUtc(first));
            }
        }

        [Fact]
        public void VersionsAreFetchedThroughS3()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            using (var acc = Start(out var pac, s3: "http://127.0.0.1:5005"))
            {
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 1));
                Assert.Equal("one", AcceleratorProcess.Read(pac.GetStream(model, e1, e1 + "/a.dat")));
            }
        }

        [Fact]
        public void ADownloadAnswered403IsRetriedOnceAndAVersionWithAFailingFileIsNotRecorded()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            var e2 = AddVersion(2, "a.dat", "two");
            // Version 2 gets a second file, which the front always refuses.
            File.WriteAllText(Path.Combine(server, model, "2_" + e2, "bad.dat"), "never served");
            var forbidden = new List<string>();
            using (var acc = Start(out var pac, s3: StartS3Front(forbidden)))
            {
                Open(pac);
                Assert.True(acc.LogHas("Failed to read data for", 60));
                Assert.Equal("one", AcceleratorProcess.Read(pac.GetStream(model, e1, e1 + "/a.dat")));
                Assert.Contains(e1, Assert.Single(Recorded(acc, model)));
                // Version 1's a.dat is in forbidden only once: its first GET got 403 and the retry
                // passed.
                Assert.Single(forbidden, k => k.EndsWith(e1 + "/a.dat"));
                // bad.dat is refused twice, which means one try plus one retry; after that,
                // version 2 stays unrecorded, as the Single above shows.
                Assert.Equal(2, forbidden.Count(k => k.EndsWith("bad.dat")));
            }
        }

        [Fact]
        public void ADeletedModelIsCleanedUp()
        {
            AddVersion(1, "a.dat", "one");
            using (var acc = Start(out var pac))
            {
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 1));
                // With the model's folder gone, ModelServer's Versions throws ModelMissingFault on
                // the next read, and the program is expected to delete its cache of the model.
                Directory.Delete(Path.Combine(server, model), true);
                Open(pac);
                Assert.True(Until(() => !Directory.Exists(Path.Combine(acc.Root, model))));
                Assert.True(acc.LogHas("has been cleaned up successfully"));
            }
        }

        [Fact]
        public void ARollbackDropsTheVersionsTheServerNoLongerLists()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            var e2 = AddVersion(2, "a.dat", "two");
            using (var acc = Start(out var pac))
            {
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 2));
                // Removing the 2_ folder leaves version 1 alone in the server's history. A read
                // from version 2 then faults with ModelIncompatibleRollbackFault, and the program
                // must drop version 2 from .ver.
                Directory.Delete(Directory.GetDirectories(Path.Combine(server, model), "2_*")[0], true);
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 1));
                Assert.Contains(e1, Recorded(acc, model)[0]);
            }
        }

        [Fact]
        public void NothingIsFetchedWhenNoOneIsLoggedIn()
        {
            AddVersion(1, "a.dat", "one");
            // An empty LoginUserId means no one is logged in, so the program logs that it skips
            // fetching and creates no model folder.
            using (var acc = Start(out var pac, user: ""))
            {
                Open(pac);
                Assert.True(acc.LogHas("No active A360 login at this time; skipping FetchStreams"));
                Assert.False(Directory.Exists(Path.Combine(acc.Root, model)));
            }
        }

        public void Dispose()
        {
            // Runs after each test, once its using block has already killed the program.
            host?.Close();
            front?.Close();
            try { Directory.Delete(server, true); } catch (Exception) { }
        }
    }
}
