/*
 * Runs the shared StorageJobs against the fileSystem provider and adds a check of where its keys
 * may land on disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autodesk.RevitServer.Storage;
using Xunit;

namespace Tests.Storage
{
    public class FileSystemStorageTests : StorageJobs
    {
        public FileSystemStorageTests() : base("fileSystem")
        {
        }

        /// <summary>
        /// The verb is not used; the same file URI serves both the GET and the DELETE jobs.
        /// </summary>
        protected override Uri UriOf(string key, string verb = "GET") => new Uri("file:///" + key);

        [Fact]
        public async Task KeysResolveUnderTheRootOrTheRequestsDataLocation()
        {
            // A key that climbs out of the storage root with .. is refused with ArgumentException.
            var outside = new PutDataRequest { Key = "../outside.txt", ContentType = "text/plain" };
            await Assert.ThrowsAsync<ArgumentException>(() => Storage.PutStreamAsync(outside, StreamOf("x")));

            var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var put = new PutModelDataRequest { ProjectId = ProjectId, ModelId = ModelId, Key = "elsewhere", ContentType = "text/plain" };
            // DataLocation metadata replaces the root, so the model key resolves under this fresh
            // temp directory instead.
            put.Metadata[MetadataTags.DataLocation] = location;
            await Storage.PutStreamAsync(put, StreamOf("elsewhere"));
            Assert.Equal("elsewhere", File.ReadAllText(Path.Combine(location, ModelKey("elsewhere"))));
        }
    }
}
