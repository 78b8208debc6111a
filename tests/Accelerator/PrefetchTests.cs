using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Autodesk.RevitServer.Client.Accelerator.Core;
using Xunit;

namespace Tests.Accelerator
{
    /// <summary>
    /// The accelerator's prefetching (issue 7's 008 part): the program, fed OpenModel activities, keeps its cache of a
    /// model in step with the model-server stand-in (hosted here, over a folder of versions).
    /// </summary>
    public sealed class PrefetchTests : IDisposable
    {
        private readonly string server = Path.Combine(Path.GetTempPath(), "acc-srv-" + Guid.NewGuid().ToString("N"));
        private readonly string model = Guid.NewGuid().ToString();
        private ServiceHost host;

        private string AddVersion(int number, string file, string text)
        {
            var episode = Guid.NewGuid().ToString();
            var folder = Directory.CreateDirectory(Path.Combine(server, model, number + "_" + episode)).FullName;
            File.WriteAllText(Path.Combine(folder, file), text);
            return episode;
        }

        /// <summary>Starts the model server (file URIs, or S3 URLs presigned by test.sh's S3 server) and the program.</summary>
        private AcceleratorProcess Start(out IPacService pac, string user = "user1", string pollSec = "60", bool s3 = false)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var node = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = ModelServer.ModelServer.Start(s3 ? new ModelServer.ModelServer(server, "http://127.0.0.1:5005", "accelerator-models")
                                                    : new ModelServer.ModelServer(server), node);
            var acc = new AcceleratorProcess(new Dictionary<string, string> { { "TargetNode", node }, { "LoginUserId", user }, { "PollFrequencySec", pollSec } });
            pac = acc.StartAndConnect();
            return acc;
        }

        private void Open(IPacService pac)
        {
            pac.SendActivity("OpenModel", "project:" + model + ":1:0:" + Guid.NewGuid() + ":" + Guid.NewGuid() + ":Read");
        }

        private static string[] Recorded(AcceleratorProcess acc, string model)
        {
            var file = Path.Combine(acc.Root, model, model + ".ver");
            return File.Exists(file) ? AcceleratorProcess.ReadShared(file).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        }

        private static bool Until(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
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
                var first = Path.Combine(acc.Root, model, e1, "a.dat");
                var written = File.GetLastWriteTimeUtc(first);
                var e2 = AddVersion(2, "b.dat", "two");

                Assert.True(Until(() => Recorded(acc, model).Length == 2, 90));
                Assert.Equal("two", AcceleratorProcess.Read(pac.GetStream(model, e2, e2 + "/b.dat")));
                Assert.Equal(written, File.GetLastWriteTimeUtc(first));
            }
        }

        [Fact]
        public void VersionsAreFetchedThroughS3()
        {
            var e1 = AddVersion(1, "a.dat", "one");
            using (var acc = Start(out var pac, s3: true))
            {
                Open(pac);
                Assert.True(Until(() => Recorded(acc, model).Length == 1));
                Assert.Equal("one", AcceleratorProcess.Read(pac.GetStream(model, e1, e1 + "/a.dat")));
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
            using (var acc = Start(out var pac, user: ""))
            {
                Open(pac);
                Assert.True(acc.LogHas("No active A360 login at this time; skipping FetchStreams"));
                Assert.False(Directory.Exists(Path.Combine(acc.Root, model)));
            }
        }

        public void Dispose()
        {
            host?.Close();
            try { Directory.Delete(server, true); } catch (Exception) { }
        }
    }
}
