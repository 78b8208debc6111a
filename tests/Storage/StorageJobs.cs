/*
 * Defines the storage jobs every provider must pass, as an abstract xUnit class whose facts run
 * once for each derived provider test class. The constructor builds IDataStorage through
 * AddRevitServerStorage with SHA256 hashing and the provider name the subclass passes. The
 * subclass supplies UriOf so the same jobs can also read and delete by URI. Each job puts data
 * under model, publish, plain or message-result keys, reads it back through files, streams or
 * URIs, and compares contents and sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.S3;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests.Storage
{
    /// <summary>The storage jobs, run for each provider as ServiceCollectionExtensions builds it.</summary>
    public abstract class StorageJobs
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own logger and its own
        /// ProjectId and ModelId, which keeps keys from different tests apart.
        /// </summary>
        protected readonly ListLogger Logger = new ListLogger();
        protected readonly Guid ProjectId = Guid.NewGuid();
        protected readonly Guid ModelId = Guid.NewGuid();
        protected readonly IDataStorage Storage;

        protected StorageJobs(string provider)
        {
            // Every shared job uses SHA256 hashing, and the provider name decides which
            // implementation the container returns.
            Storage = new ServiceCollection().AddRevitServerStorage(Logger, provider, S3HashingAlgorithm.SHA256)
                .BuildServiceProvider().GetService<IDataStorage>();
        }

        /// <summary>The URI that reaches a stored key with the given HTTP verb.</summary>
        protected abstract Uri UriOf(string key, string verb = "GET");

        /// <summary>
        /// Mirrors the key format that CreateKey produces, checked in the last job, so tests can
        /// address model data by plain key or by URI.
        /// </summary>
        protected string ModelKey(string key) => $"projects/{ProjectId}/models/{ModelId}/data/{key}";

        /// <summary>
        /// GetTempFileName creates an empty file, and null text leaves it empty, so download jobs
        /// get a target that already exists.
        /// </summary>
        protected static string TempFile(string text = null)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text ?? "");
            return path;
        }

        protected static Stream StreamOf(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Disposing the reader also disposes the stream, so each stream passed in is read to the
        /// end and closed.
        /// </summary>
        protected static string Read(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private GetModelDataRequest Get(string key) => new GetModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = key };

        [Fact]
        public async Task PutsModelDataFromFileAndStreamAndGetsItBack()
        {
            var put = new PutModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = "model.rvt", ContentType = "application/octet-stream" };
            // The 11 below is the UTF-8 byte count of "from a file".
            await Storage.PutFileAsync(put, TempFile("from a file"));
            var target = TempFile();
            await Storage.GetFileAsync(Get("model.rvt"), target);
            Assert.Equal("from a file", File.ReadAllText(target));
            Assert.Equal(11, await Storage.GetFileSizeAsync(Get("model.rvt")));

            // Putting to the same key again replaces the earlier content.
            await Storage.PutStreamAsync(put, StreamOf("from a stream"));
            Assert.Equal("from a stream", Read(await Storage.GetStreamAsync(Get("model.rvt"))));
        }

        [Fact]
        public async Task PutsAndGetsPublishModelData()
        {
            await Storage.PutFileAsync(new PutPublishModelDataRequest { ModelId = ModelId, Key = "family.rfa", ContentType = "application/octet-stream" }, TempFile("published"));
            var get = new GetPublishModelDataRequest { ModelId = ModelId, Key = "family.rfa" };
            var target = TempFile();
            await Storage.GetFileAsync(get, target);
            Assert.Equal("published", File.ReadAllText(target));
            // 9 is the byte count of "published".
            Assert.Equal(9, await Storage.GetFileSizeAsync(get));
        }

        [Fact]
        public async Task PutsByPlainKey()
        {
            // A plain PutDataRequest with the full model key can be read back through a model-data
            // request, since both address the same key.
            await Storage.PutFileAsync(new PutDataRequest { Key = ModelKey("plain.txt"), ContentType = "text/plain" }, TempFile("plain"));
            Assert.Equal("plain", Read(await Storage.GetStreamAsync(Get("plain.txt"))));
        }

        [Fact]
        public async Task GetsSeveralModelFilesAtOnce()
        {
            var put = new PutModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, ContentType = "text/plain" };
            var mapping = new Dictionary<string, string>();
            foreach (var key in new[] { "one", "two" })
            {
                // The same request object is reused with only its Key changed, and each key gets
                // its own empty target file.
                put.Key = key;
                await Storage.PutStreamAsync(put, StreamOf("content " + key));
                mapping[key] = TempFile();
            }
            // KeyPathMapping maps each model key to the file it is downloaded into.
            await Storage.GetMultipleFilesAysnc(new GetMultipleModelDataToFilesRequest { ProjectId = ProjectId, ModelId = ModelId, KeyPathMapping = mapping });
            Assert.Equal("content one", File.ReadAllText(mapping["one"]));
            Assert.Equal("content two", File.ReadAllText(mapping["two"]));
        }

        [Fact]
        public async Task GetsByUriToAFileAndAsAStream()
        {
            await Storage.PutStreamAsync(new PutDataRequest { Key = ModelKey("by-uri"), ContentType = "text/plain" }, StreamOf("by uri"));
            // The target's directory does not exist yet, so the job relies on GetFileAsync
            // creating it.
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "by-uri");
            await Storage.GetFileAsync(new GetDataRequest { Uri = UriOf(ModelKey("by-uri")) }, target);
            Assert.Equal("by uri", File.ReadAllText(target));
            Assert.Equal("by uri", Read(await Storage.GetStreamAsync(new GetDataRequest { Uri = UriOf(ModelKey("by-uri")) })));
        }

        [Fact]
        public async Task PutsAndGetsMessageResults()
        {
            var requestId = Guid.NewGuid().ToString();
            await Storage.PutMessageResultAsync(new PutMessageResultRequest { RequestId = requestId, KeyPath = requestId + "/result.json", Json = "{\"ok\":true}" });
            var json = await Storage.GetMessageResultAsync(new GetMessageResultRequest { RequestId = requestId, KeyPath = requestId + "/result.json" });
            // TrimEnd lets trailing whitespace after the stored JSON pass.
            Assert.Equal("{\"ok\":true}", json.TrimEnd());
        }

        [Fact]
        public async Task DeletesModelDataAndByUri()
        {
            var put = new PutModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = "gone", ContentType = "text/plain" };
            await Storage.PutStreamAsync(put, StreamOf("gone"));
            await Storage.DeleteStreamAsync(new DeleteModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = "gone" });
            // A deleted key is expected to report size 0 here rather than raise an error.
            Assert.Equal(0, await Storage.GetFileSizeAsync(Get("gone")));

            await Storage.PutStreamAsync(put, StreamOf("gone"));
            // The second delete goes through a URI made for the DELETE verb.
            await Storage.DeleteStreamAsync(new DeleteDataRequest { Uri = UriOf(ModelKey("gone"), "DELETE") });
            Assert.Equal(0, await Storage.GetFileSizeAsync(Get("gone")));
        }

        [Fact]
        public void CreatesKeyAndPathFromTheConfiguredFormats()
        {
            Assert.Equal(ModelKey("k"), Storage.CreateKey(ProjectId, ModelId, "k"));
            // CreatePath yields the model prefix without the data part that ModelKey adds.
            Assert.Equal($"projects/{ProjectId}/models/{ModelId}", Storage.CreatePath(ProjectId, ModelId));
        }
    }
}
