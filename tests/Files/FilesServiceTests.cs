/*
 * Drives the Files web service through its upload, download and file-record clients, covering
 * chunked and one-shot uploads, aborts, deletes, attribute updates, queries, idle-upload cleanup,
 * faults and the completion callback. Every test makes its own application name with NewApp, so
 * attribute queries see only that test's files. A chunked upload is UploadStart, then UploadChunk
 * calls, then UploadFinish. The record reports IsUploading until storing completes, which
 * WaitUntilStored polls for. ReadAll reads the stored bytes back through the streamed download
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Autodesk.Social.Services.Files.ServiceContracts.Client.Internals;
using Server = Autodesk.Social.Services.Files.ServiceContracts;
using Wrappers = Autodesk.Social.Services.Files.ServiceContracts.Client;
using Xunit;

namespace Tests.Files
{
    // The jobs of the Files web service, through its client wrappers, against the service that
    // Autodesk.Social/start.sh runs on 127.0.0.1:5044 (test.sh starts it).
    public class FilesServiceTests
    {
        /// <summary>
        /// One client of each kind serves every test in the class.
        /// </summary>
        static readonly Wrappers.FileUploadServiceClient Upload = new Wrappers.FileUploadServiceClient();
        static readonly Wrappers.FileDownloadServiceClient Download = new Wrappers.FileDownloadServiceClient();
        static readonly Wrappers.FilesServiceClient Files = new Wrappers.FilesServiceClient();

        static string NewApp() { return "app-" + Guid.NewGuid().ToString("N"); }

        static Dictionary<string, object> Attrs(params string[] pairs)
        {
            var d = new Dictionary<string, object>();
            // Arguments alternate key and value. For example, Attrs("color", "red", "shape",
            // "round") gives two entries, and Attrs() gives an empty dictionary.
            for (int i = 0; i < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
            return d;
        }

        static void Chunk(string id, byte[] bytes)
        {
            Upload.UploadChunk(new FileUploadMessage(id, new MemoryStream(bytes)));
        }

        static string SyncUpload(string app, string scope, byte[] bytes, Dictionary<string, object> attrs)
        {
            // The declared length is the byte count, and the reply carries the new file's id.
            return Upload.SynchronousUpload(new SynchronousFileUploadMessage(app, attrs, bytes.Length, scope, new MemoryStream(bytes))).FileId;
        }

        static FileElement WaitUntilStored(string id)
        {
            // Polls up to 100 times, 100 ms apart, so a store has about ten seconds before the
            // TimeoutException.
            for (int i = 0; i < 100; i++)
            {
                var file = Files.GetFileById(id);
                if (!file.IsUploading) return file;
                Thread.Sleep(100);
            }
            throw new TimeoutException("upload " + id + " never completed");
        }

        static void AssertNotFound(string id)
        {
            Assert.Throws<FaultException<NotFoundFault>>(() => Files.GetFileById(id));
        }

        [Fact]
        public void ChunkedUpload_StoresTheFileAndPostsTheOutcomeToTheCallback()
        {
            using (var listener = new HttpListener())
            {
                // The listener is started and awaiting a request before UploadStart, so the
                // service's callback has somewhere to land.
                listener.Prefixes.Add("http://127.0.0.1:5046/done/");
                listener.Start();
                var callback = listener.GetContextAsync();

                // The declared size 6 matches the three 2-byte chunks; the short-upload test shows
                // that a mismatch makes UploadFinish fault.
                string id = Upload.UploadStart(NewApp(), "scope", 6, Attrs("name", "a.txt"), "http://127.0.0.1:5046/done/");
                Chunk(id, Encoding.ASCII.GetBytes("ab"));
                Chunk(id, Encoding.ASCII.GetBytes("cd"));
                Chunk(id, Encoding.ASCII.GetBytes("ef"));
                Upload.UploadFinish(id);

                // The test waits up to 20 seconds for the callback, then answers with a success
                // body and closes the response.
                Assert.True(callback.Wait(20000));
                string posted = new StreamReader(callback.Result.Request.InputStream).ReadToEnd();
                var reply = Encoding.UTF8.GetBytes("{\"success\":true}");
                callback.Result.Response.OutputStream.Write(reply, 0, reply.Length);
                callback.Result.Response.Close();

                // The posted body names the upload and reports a Result of 0 for this successful
                // upload.
                Assert.Contains("\"UploadId\":\"" + id + "\"", posted);
                Assert.Contains("\"Result\":0", posted);
                var file = WaitUntilStored(id);
                Assert.Equal(6, file.Size);
                Assert.Equal("abcdef", Encoding.ASCII.GetString(ReadAll(id)));
            }
        }

        [Fact]
        public void AbortUpload_RemovesTheStartedUpload()
        {
            string id = Upload.UploadStart(NewApp(), null, 4, Attrs(), null);
            Chunk(id, new byte[] { 1, 2 });
            Upload.AbortUpload(id);
            AssertNotFound(id);
            // Aborting also removes the partial chunk file from the service's temp folder.
            Assert.False(File.Exists(Path.Combine("/tmp/files-service/temp", id)));
        }

        [Fact]
        public void SynchronousUpload_StoresTheFile()
        {
            string id = SyncUpload(NewApp(), "s", new byte[] { 9, 8, 7 }, Attrs("k", "v"));
            Assert.Equal(new byte[] { 9, 8, 7 }, ReadAll(id));
        }

        [Fact]
        public void SynchronousUpload_OverTheMaximumSize_IsRefusedAndLeavesNoRecord()
        {
            string app = NewApp();
            // One byte over 1048576, the size the service refuses for a synchronous upload.
            var tooLarge = new byte[1048576 + 1];
            Assert.Throws<FaultException<Server.FileTooLargeFault>>(() => SyncUpload(app, null, tooLarge, Attrs()));
            // The application name is new, so an empty query shows that the refused upload left no
            // record.
            Assert.Empty(Files.GetFilesThatMatchAttributes(app, null, Attrs()));
        }

        [Fact]
        public void DownloadFile_ReturnsTheBytesAndAttributes()
        {
            string id = SyncUpload(NewApp(), null, Encoding.ASCII.GetBytes("hello"), Attrs("color", "red"));
            using (var message = Download.DownloadFile(new FileDownloadMessage(id)))
            {
                Assert.Equal(5, message.StreamLength);
                Assert.Equal("red", message.Attributes["color"]);
                Assert.Equal("hello", new StreamReader(message.Stream).ReadToEnd());
            }
        }

        [Fact]
        public void GetFileById_ReturnsTheRecord()
        {
            string id = SyncUpload(NewApp(), null, new byte[10], Attrs("color", "blue"));
            var file = Files.GetFileById(id);
            Assert.Equal(id, file.Id);
            Assert.Equal(10, file.Size);
            Assert.False(file.IsUploading);
            Assert.Equal("blue", file.Attributes["color"]);
        }

        [Fact]
        public void DeleteFile_RemovesRecordAndContents()
        {
            string id = SyncUpload(NewApp(), null, new byte[3], Attrs());
            Files.DeleteFile(id);
            AssertNotFound(id);
            // Downloading a deleted id faults with the server contract's NotFoundFault, while
            // GetFileById faults with the client one.
            Assert.Throws<FaultException<Server.NotFoundFault>>(() => Download.DownloadFile(new FileDownloadMessage(id)));
        }

        [Fact]
        public void UpdateFileAttributes_ChangesAndAddsValuesAndKeepsTheRest()
        {
            string id = SyncUpload(NewApp(), null, new byte[3], Attrs("color", "red", "shape", "round"));
            // The update merges: color is replaced, size is added, and shape is kept.
            Files.UpdateFileAttributes(id, Attrs("color", "green", "size", "xl"));
            var attributes = Files.GetFileById(id).Attributes;
            Assert.Equal("green", attributes["color"]);
            Assert.Equal("xl", attributes["size"]);
            Assert.Equal("round", attributes["shape"]);
        }

        [Fact]
        public void GetFilesThatMatchAttributes_FiltersOnApplicationScopeAndValues()
        {
            string app = NewApp();
            string red1 = SyncUpload(app, "s1", new byte[1], Attrs("color", "red"));
            string red2 = SyncUpload(app, "s2", new byte[1], Attrs("color", "red"));
            SyncUpload(app, "s1", new byte[1], Attrs("color", "blue"));
            // A red file under another application must not appear in this application's results.
            SyncUpload(NewApp(), "s1", new byte[1], Attrs("color", "red"));

            // Ids are sorted on both sides, so the check does not depend on the order of the
            // results.
            var all = Files.GetFilesThatMatchAttributes(app, null, Attrs("color", "red")).Select(f => f.Id).OrderBy(i => i);
            Assert.Equal(new[] { red1, red2 }.OrderBy(i => i), all);
            // Scope s1 with red matches red1 only; the blue s1 file and the s2 file are excluded.
            var scoped = Files.GetFilesThatMatchAttributes(app, "s1", Attrs("color", "red"));
            Assert.Equal(red1, Assert.Single(scoped).Id);
        }

        [Fact]
        public void CompletedUpload_DeletesUploadsIdleLongerThanTheTimeout_ButNotFreshOnes()
        {
            // Web.config: UploadingToFileManagerTimeoutSeconds="5", checked after every completed upload.
            string idle = Upload.UploadStart(NewApp(), null, 4, Attrs(), null);
            Chunk(idle, new byte[] { 1 });
            // Six seconds is past the five-second timeout, so idle counts as idle, while fresh,
            // started after the sleep, does not.
            Thread.Sleep(6000);
            string fresh = Upload.UploadStart(NewApp(), null, 4, Attrs(), null);

            // Completing this one-byte upload triggers the cleanup pass.
            string done = Upload.UploadStart(NewApp(), null, 1, Attrs(), null);
            Chunk(done, new byte[] { 1 });
            Upload.UploadFinish(done);
            WaitUntilStored(done);
            // Cleanup may finish after UploadFinish returns, so Exists is polled for up to five
            // seconds.
            for (int i = 0; i < 50 && Exists(idle); i++) Thread.Sleep(100);

            AssertNotFound(idle);
            // Fresh has no chunks but is still within the timeout, so it survives as uploading.
            Assert.True(Files.GetFileById(fresh).IsUploading);
        }

        [Fact]
        public void Faults_NotFoundForAnUnknownId_CorruptFileForAShortUpload()
        {
            AssertNotFound("no-such-file");
            Assert.Throws<FaultException<NotFoundFault>>(() => Files.DeleteFile("no-such-file"));

            string id = Upload.UploadStart(NewApp(), null, 10, Attrs(), null);
            Chunk(id, new byte[4]);
            // Only 4 of the declared 10 bytes arrived, so finishing faults with CorruptFileFault.
            Assert.Throws<FaultException<Server.CorruptFileFault>>(() => Upload.UploadFinish(id));
        }

        [Fact]
        public void CompletionCallbackThatFails_KeepsTheStoredFileAndTheService()
        {
            // Nothing listens on port 1, so the completion callback fails.
            string id = Upload.UploadStart(NewApp(), null, 2, Attrs(), "http://127.0.0.1:1/unreachable");
            Chunk(id, new byte[] { 4, 5 });
            Upload.UploadFinish(id);
            WaitUntilStored(id);
            // The pause gives the failed callback time to run before the file is read back, which
            // shows that the failure does not remove it.
            Thread.Sleep(1000);
            Assert.Equal(new byte[] { 4, 5 }, ReadAll(id));
        }

        static bool Exists(string id)
        {
            // Turns the NotFound fault into false; any other fault still propagates.
            try { Files.GetFileById(id); return true; }
            catch (FaultException<NotFoundFault>) { return false; }
        }

        static byte[] ReadAll(string id)
        {
            using (var message = Download.DownloadFile(new FileDownloadMessage(id)))
            using (var copy = new MemoryStream())
            {
                // The download stream is copied out before the message is disposed.
                message.Stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
