/*
 * Checks the accelerator's start-up against the running program, each test in its own
 * AcceleratorProcess with a fresh Home and port. Most tests seed files under Root, or pass a
 * settings dictionary, before StartAndConnect. They then assert on pac.log, on the cache folder or
 * on GetStream answers. The trim test instead drives PacCacheManager in this process over sparse
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.RevitServer.Client.Accelerator.Core;
using Xunit;

namespace Tests.Accelerator
{
    /// <summary>The accelerator's start, tested against the running program.</summary>
    public class AcceleratorTests
    {
        [Fact]
        public void SecondInstanceExitsAtOnce()
        {
            using (var acc = new AcceleratorProcess())
            {
                var pac = acc.StartAndConnect();
                var second = acc.Start();
                // The second instance shares the first one's config and port, and it must exit
                // within 15 s.
                Assert.True(second.WaitForExit(15000));
                // The second instance logged nothing, and the first still serves.
                Assert.Equal(2, AcceleratorProcess.ReadShared(acc.PacLog).Split(new[] { "Successfully initialized PAC logging." }, StringSplitOptions.None).Length);
                pac.GetStream(" ", " ", " ").Dispose();
            }
        }

        [Fact]
        public void LogsAreWrittenUnderTheCacheRoot()
        {
            using (var acc = new AcceleratorProcess())
            {
                acc.StartAndConnect();
                Assert.True(acc.LogHas("Cache initialized."));
                Assert.True(File.Exists(Path.Combine(acc.Root, "Logs", "pacAnalytics.log")));
            }
        }

        [Fact]
        public void StartUpCleansMigratesAndPrimesTheCache()
        {
            using (var acc = new AcceleratorProcess())
            {
                var parent = Path.GetDirectoryName(acc.Root);
                var model = Guid.NewGuid().ToString();
                // An older cache layout beside Root: a model folder with its .ver and .res files,
                // plus an old log in Root's parent.
                var oldCache = Path.Combine(parent, "Autodesk Revit 2015", "CollaborationCache", "user", Guid.NewGuid().ToString(), "PacCache");
                Directory.CreateDirectory(Path.Combine(oldCache, model));
                File.WriteAllText(Path.Combine(oldCache, model + ".ver"), "versions");
                File.WriteAllText(Path.Combine(oldCache, model + ".res"), "resources");
                File.WriteAllText(Path.Combine(parent, "RevitPAC.log"), "old log");
                // A leftover .tmp sits next to a complete file s1 in Root/m1.
                Directory.CreateDirectory(Path.Combine(acc.Root, "m1"));
                File.WriteAllText(Path.Combine(acc.Root, "m1", "s1.tmp"), "partial");
                File.WriteAllText(Path.Combine(acc.Root, "m1", "s1"), "primed");

                var pac = acc.StartAndConnect();

                // Start-up is expected to delete the old log, move .ver and .res into
                // Root/<model>, remove the old cache, drop the .tmp and still serve s1.
                Assert.False(File.Exists(Path.Combine(parent, "RevitPAC.log")));
                Assert.Equal("versions", File.ReadAllText(Path.Combine(acc.Root, model, model + ".ver")));
                Assert.Equal("resources", File.ReadAllText(Path.Combine(acc.Root, model, model + ".res")));
                Assert.False(Directory.Exists(oldCache));
                Assert.False(File.Exists(Path.Combine(acc.Root, "m1", "s1.tmp")));
                Assert.Equal("primed", AcceleratorProcess.Read(pac.GetStream("m1", "e1", "s1")));
            }
        }

        [Fact]
        public void SettingsAreClamped()
        {
            // Each value lies outside its range, and the log line expects it moved to a bound: 100
            // MB becomes 500, 90 percent becomes 50, 1 s becomes 60 and 1000 becomes 256.
            // TrimFreqeuncy 900 and QueueDepth 20 match the defaults in the next test.
            var settings = new Dictionary<string, string> { { "DiskCacheLimitMB", "100" }, { "TrimPercentage", "90" }, { "PollFrequencySec", "1" }, { "RevisionFetchLimit", "1000" } };
            using (var acc = new AcceleratorProcess(settings))
            {
                acc.StartAndConnect();
                Assert.True(acc.LogHas("CacheLimit: 500, TrimPercent: 50, TrimFreqeuncy: 900, QueueDepth: 20, RevisionFetchLimit: 256, PollFrequency: 60"));
            }
        }

        [Fact]
        public void OneBadSettingResetsAllToDefaults()
        {
            // The test expects "yes" to make reading the settings fail, and the whole set then
            // falls back to defaults. So CacheLimit reads 5120, not the 500 that clamping 100
            // would give.
            var settings = new Dictionary<string, string> { { "DiskCacheLimitMB", "100" }, { "ShowSystemTrayUI", "yes" } };
            using (var acc = new AcceleratorProcess(settings))
            {
                acc.StartAndConnect();
                Assert.True(acc.LogHas("Cache failed to retrieve settings. Use defaults."));
                Assert.True(acc.LogHas("CacheLimit: 5120, TrimPercent: 25, TrimFreqeuncy: 900, QueueDepth: 20, RevisionFetchLimit: 256, PollFrequency: 120"));
            }
        }

        [Fact]
        public void SendActivityReachesActivityManagerAndAWrongNameIsOnlyLogged()
        {
            using (var acc = new AcceleratorProcess())
            {
                var pac = acc.StartAndConnect();
                // "Touchy" is not a known activity, so only the failure is logged, while "Touch"
                // is logged with its context.
                pac.SendActivity("Touchy", "ctx-1");
                pac.SendActivity("Touch", "ctx-2");
                Assert.True(acc.LogHas("Activity Touch: ctx-2"));
                Assert.True(acc.LogHas("Unable to send activity."));
                // With 0 seconds this is a single look, taken after the other two lines have
                // appeared.
                Assert.False(acc.LogHas("ctx-1", 0));
            }
        }

        [Fact]
        public void GetStreamServesCachedFilesAgainAndAnswersAMissWithNoBytes()
        {
            using (var acc = new AcceleratorProcess())
            {
                // Files written before the start are expected to be taken into the cache and
                // served.
                Directory.CreateDirectory(Path.Combine(acc.Root, "m1"));
                File.WriteAllText(Path.Combine(acc.Root, "m1", "a"), "first");
                File.WriteAllText(Path.Combine(acc.Root, "m1", "b"), "second");
                var pac = acc.StartAndConnect();
                // Two passes show that a file is served again, not only once.
                for (var i = 0; i < 2; i++)
                {
                    Assert.Equal("first", AcceleratorProcess.Read(pac.GetStream("m1", "e1", "a")));
                    Assert.Equal("second", AcceleratorProcess.Read(pac.GetStream("m1", "e1", "b")));
                    // A leading slash in the resource name finds the same file.
                    Assert.Equal("first", AcceleratorProcess.Read(pac.GetStream("m1", "e1", "/a")));
                }
                // A miss and an empty second argument both answer an empty stream, and neither
                // removes the cached file a.
                Assert.Equal("", AcceleratorProcess.Read(pac.GetStream("m1", "e1", "missing")));
                Assert.Equal("", AcceleratorProcess.Read(pac.GetStream("m1", "", "a")));
                Assert.True(File.Exists(Path.Combine(acc.Root, "m1", "a")));
            }
        }

        [Fact]
        public void TrimRemovesCachedFilesOnlyWhenOverTheLimit()
        {
            var root = Path.Combine(Path.GetTempPath(), "acc-trim-" + Guid.NewGuid().ToString("N"));
            var files = new List<string>();
            for (var i = 0; i < 8; i++)
            {
                files.Add(Path.Combine(root, "m1", "s" + i));
                Directory.CreateDirectory(Path.GetDirectoryName(files[i]));
                using (var file = File.Create(files[i]))
                {
                    file.SetLength(100L * 1024 * 1024); // sparse: 800 MB in all, no disk used
                }
            }
            // Passing nonPublic true lets Activator use a non-public constructor.
            var cache = (PacCacheManager)Activator.CreateInstance(typeof(PacCacheManager), true);
            try
            {
                cache.Init(root);
                // With 800 MB cached, a limit of 1000 is not exceeded, so Trim returns false and
                // removes nothing. The limit of 500 in the next call is exceeded, so that call
                // returns true.
                Assert.False(cache.Trim(50, 1000));
                Assert.True(files.TrueForAll(File.Exists));

                Assert.True(cache.Trim(50, 500));

                // MemoryCache picks the share of entries to drop; their files go, the rest stay served.
                var kept = files.FindAll(File.Exists);
                // At least one file must go and at least one must stay.
                Assert.InRange(kept.Count, 1, 7);
                Assert.True(kept.TrueForAll(cache.Contains));
            }
            finally
            {
                cache.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
