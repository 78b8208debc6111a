/*
 * Stores and reads model data, published model data, Uri-addressed data and message JSON as files
 * under configured root folders, going through IFileSystem for every disk access. Each operation
 * validates its request, then runs its blocking file work inside a task started with the caller's
 * token; the task builds a path, checks for cancellation, then copies, reads, writes or deletes.
 * Data paths come from the CreateFilePath overloads, which turn ids and keys into a relative key,
 * let a per-request DataLocation tag replace the root, and pass the result through
 * EnsureWithinRoot. Message paths go through CreateMessagePath under the separate message root
 * instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.Configuration;
using Microsoft.Extensions.Logging;

namespace Autodesk.RevitServer.Storage.FileSystem
{
    /// <summary>
    /// Facilitates integration with the File System interface.
    /// </summary>
    public class FileSystemDataStorage : BaseDataStorage, IDataStorage
    {
        /// <summary>
        /// Schemes accepted for Uri-based requests. Only the Uri's AbsolutePath locates the file,
        /// so the host of an http or https address plays no part in the path.
        /// </summary>
        private static readonly string[] _supportedSchemes =
            {
                Uri.UriSchemeFile,
                Uri.UriSchemeHttp,
                Uri.UriSchemeHttps
            };
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Both roots are read from configuration once, in the constructor. A request's
        /// DataLocation tag can replace _rootPath for one call; _messageRoot has no such override.
        /// </summary>
        private string _rootPath;
        private string _messageRoot;

        /// <summary>
        /// Constructor
        /// </summary>
        public FileSystemDataStorage(ILogger logger, IFileSystem fileSystem)
        {
            _rootPath = StorageConfiguration.Section.FileSystem.Path.Root;
            _messageRoot = StorageConfiguration.Section.FileSystem.MessageStore.Root;
            _logger = logger;
            _fileSystem = fileSystem;
        }

        /// <inheritdoc />
        public string Name => "fileSystem";


        /// <inheritdoc />
        public bool TryGetConfigurationValue(string tag, out object value)
        {
            Guard.IsNullOrWhiteSpace(tag, nameof(tag));

            value = null;
            // DataLocation reports the configured root, not any per-request override.
            if (tag == "DataLocation")
            {
                value = StorageConfiguration.Section.FileSystem.Path.Root;
                return true;
            }
            if (tag == "Region")
            {
                // Region is the volume root of the storage root; for example,
                // c:\temp\revitserver.storage gives c:\ on Windows.
                value = _fileSystem.Path.GetPathRoot(StorageConfiguration.Section.FileSystem.Path.Root);
                return true;
            }
            // Any other tag returns false and leaves value null.
            return false;
        }

        /// <inheritdoc />
        public string CreatePath(Guid projectId, Guid modelId)
        {
            // Fills PathFormat with the two ids in invariant culture. The default
            // projects/{0}/models/{1} yields projects/<projectId>/models/<modelId>, with each Guid
            // in its default hyphenated form.
            return string.Format(
                CultureInfo.InvariantCulture,
                (StorageConfiguration.Section.KeyPath.PathFormat),
                projectId, modelId);
        }

        /// <inheritdoc />
        public async Task GetFileAsync(IGetModelDataRequest request, string filePath, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            // A token that is already cancelled stops the task before it starts. The check inside
            // the task catches a cancel that arrives while the path is built. SafeCopy then copies
            // from storage to filePath, overwriting filePath.
            await Task.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(sourcePath, filePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task GetFileAsync(IGetPublishModelDataRequest request, string filePath, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            await Task.Factory.StartNew(() =>
            {
                // Publish data has no project id, so its key comes from the model id and the key
                // alone.
                var sourcePath = CreateFilePath(request, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(sourcePath, filePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task GetMultipleFilesAysnc(IGetMultipleModelDataToFilesRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            var tasks = new System.Collections.Generic.Queue<Task>();
            // Each entry maps a stored data key to the local file path it is copied to.
            foreach (var entry in request.KeyPathMapping)
            {
                var task = Task.Run(() =>
                    {
                        var sourcePath = CreateFilePath(request, request.ProjectId, request.ModelId, entry.Key);
                        cancellationToken.ThrowIfCancellationRequested();
                        SafeCopy(sourcePath, entry.Value);
                    },
                    cancellationToken
                );
                tasks.Enqueue(task);
                // Each copy is awaited before the next entry starts, so copies run one at a time
                // in enumeration order, and the first failure or cancel ends the loop. The closing
                // WhenAll then sees only tasks that have already completed.
                await task.ConfigureAwait(false);
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task GetFileAsync(IGetDataRequest request, string filePath, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            // Uri requests must use the file, http or https scheme; this is checked before
            // filePath.
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            await Task.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.Uri);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(sourcePath, filePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<long> GetFileSizeAsync(IGetPublishModelDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            return await Task<long>.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                // A missing file yields 0 instead of throwing, the same result as an empty file.
                if (_fileSystem.File.Exists(sourcePath))
                {
                    if (!string.IsNullOrEmpty(sourcePath))
                    {
                        return _fileSystem.FileInfo.New(sourcePath).Length;
                    }
                    else
                    {
                        return 0;
                    }
                }
                return 0;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<long> GetFileSizeAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            return await Task<long>.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                if (_fileSystem.File.Exists(sourcePath))
                {
                    if (!string.IsNullOrEmpty(sourcePath))
                    {
                        return _fileSystem.FileInfo.New(sourcePath).Length;
                    }
                    else
                    {
                        return 0;
                    }
                }
                return 0;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<Stream> GetStreamAsync(IGetModelDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            return await Task<Stream>.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                // The open read stream goes to the caller, who must dispose it. A missing file
                // surfaces as the file system's own exception, not as SafeCopy's.
                return _fileSystem.File.OpenRead(sourcePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<Stream> GetStreamAsync(IGetDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            return await Task<Stream>.Factory.StartNew(() =>
            {
                var sourcePath = CreateFilePath(request, request.Uri);
                cancellationToken.ThrowIfCancellationRequested();
                return _fileSystem.File.OpenRead(sourcePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<string> GetMessageResultAsync(IGetMessageResultRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            return await Task<string>.Factory.StartNew(() =>
            {
                // Message paths ignore DataLocation and sit under the message root.
                // CreateMessagePath also creates the parent folder, even on this read.
                var sourcePath = CreateMessagePath(request.KeyPath);
                cancellationToken.ThrowIfCancellationRequested();
                return _fileSystem.File.ReadAllText(sourcePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PutFileAsync(IPutModelDataRequest request, string filePath, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            await Task.Factory.StartNew(() =>
            {
                var destPath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                // Put copies in the other direction, from the local filePath into storage,
                // overwriting any stored file at that key.
                SafeCopy(filePath, destPath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PutFileAsync(IPutPublishModelDataRequest request, string filePath,
            CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            await Task.Factory.StartNew(() =>
            {
                var destPath = CreateFilePath(request, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(filePath, destPath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PutFileAsync(IPutDataRequest request, string filePath, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNullOrWhiteSpace(filePath, nameof(filePath));

            await Task.Factory.StartNew(() =>
            {
                // The request's Key is used directly as the relative key; CreateFilePath strips
                // its leading slashes.
                var destPath = CreateFilePath(request, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(filePath, destPath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PutStreamAsync(IPutModelDataRequest request, Stream stream, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNull(stream, nameof(stream));

            await Task.Factory.StartNew(() =>
            {
                var destPath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                // The stream is copied from its current position and is not disposed here, so the
                // caller keeps ownership of it.
                SafeCopy(stream, destPath);
            }, cancellationToken).ConfigureAwait(false);
        }


        /// <inheritdoc />
        public async Task PutStreamAsync(IPutDataRequest request, Stream stream, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsNull(stream, nameof(stream));

            await Task.Factory.StartNew(() =>
            {
                var destPath = CreateFilePath(request, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                SafeCopy(stream, destPath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task PutMessageResultAsync(IPutMessageResultRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            await Task.Factory.StartNew(() =>
            {
                var destinationPath = CreateMessagePath(request.KeyPath);
                cancellationToken.ThrowIfCancellationRequested();
                // WriteAllText replaces any existing message file at that path.
                _fileSystem.File.WriteAllText(destinationPath, request.Json);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task DeleteStreamAsync(IDeleteModelDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);

            await Task.Factory.StartNew(() =>
            {
                var deletePath = CreateFilePath(request, request.ProjectId, request.ModelId, request.Key);
                cancellationToken.ThrowIfCancellationRequested();
                // Only the file is deleted; any folders created for it remain.
                _fileSystem.File.Delete(deletePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task DeleteStreamAsync(IDeleteDataRequest request, CancellationToken cancellationToken = default)
        {
            Guard.InvalidRequest(request);
            Guard.IsSupportedScheme(request.Uri.Scheme, SupportedSchemes);

            await Task.Factory.StartNew(() =>
            {
                var deletePath = CreateFilePath(request, request.Uri);
                cancellationToken.ThrowIfCancellationRequested();
                _fileSystem.File.Delete(deletePath);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public string[] SupportedSchemes => _supportedSchemes;

        /// <summary>
        /// CreateKey builds the model data key from the project id, model id and key. The shared
        /// overload then resolves that key against the root.
        /// </summary>
        private string CreateFilePath(IRequest request, Guid projectId, Guid modelId, string key)
        {
            return this.CreateFilePath(request, CreateKey(projectId, modelId, key));
        }

        private string CreateFilePath(IRequest request, Guid modelId, string key)
        {
            return this.CreateFilePath(request, CreateKey(modelId, key));
        }

        private string CreateFilePath(IRequest request, Uri uri)
        {
            return this.CreateFilePath(request, uri.AbsolutePath);
        }

        private string CreateFilePath(IRequest request, string key)
        {
            // A string DataLocation metadata tag on the request takes precedence over the
            // configured root; without one, _rootPath is used.
            if (!MetadataTags.TryGetValue<string>(request, "DataLocation", out string root))
            {
                root = _rootPath;
            }

            // Leading slashes are stripped because Path.Combine returns its second argument
            // unchanged when that argument is rooted, which would drop the root. On Windows,
            // Combine(c:\data, /a/b) gives /a/b, while Combine(c:\data, a/b) gives c:\data\a/b.
            var prefix = key.TrimStart('/');
            return EnsureWithinRoot(root, _fileSystem.Path.Combine(root, prefix));
        }

        private string CreateMessagePath(string keyPath)
        {
            // The key path is checked against the message root first. Then the parent folder is
            // created if it is missing, so the later read or write needs no folder setup.
            string destinationPath = EnsureWithinRoot(_messageRoot, _fileSystem.Path.Combine(_messageRoot, keyPath));
            var destinationFileInfo = _fileSystem.FileInfo.New(destinationPath);
            if (!_fileSystem.Directory.Exists(destinationFileInfo.DirectoryName))
            {
                _fileSystem.Directory.CreateDirectory(destinationFileInfo.DirectoryName);
            }
            return destinationPath;
        }

        /// <summary>
        /// Both root and path are made absolute, so .. segments are resolved before they are
        /// compared. The method returns the path as given, not its absolute form.
        /// </summary>
        private string EnsureWithinRoot(string root, string path)
        {
            // A null or empty root means the current directory.
            var fullRoot = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
            if (!fullRoot.EndsWith(_fileSystem.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) &&
                !fullRoot.EndsWith(_fileSystem.Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                // A trailing separator stops a sibling folder with a longer name from passing.
                // Without it, root c:\data would accept c:\database\x, because that string starts
                // with c:\data.
                fullRoot += _fileSystem.Path.DirectorySeparatorChar;
            }

            var fullPath = _fileSystem.Path.GetFullPath(path);
            // The ordinal comparison is case-sensitive, so a path that differs from the root only
            // in letter case, such as C:\Data against c:\data, is rejected.
            if (!fullPath.StartsWith(fullRoot, StringComparison.Ordinal))
            {
                // For example, the key ../../x resolves above the root and throws here, before any
                // file is touched.
                throw new ArgumentException($"The path {path} is outside of the storage root.");
            }

            return path;
        }

        private void SafeCopy(string sourcePath, string destPath)
        {
            var sourceFileInfo = _fileSystem.FileInfo.New(sourcePath);
            var destFileInfo = _fileSystem.FileInfo.New(destPath);

            // A missing source fails with a FileNotFoundException whose message is the source
            // path, before any destination folder is created.
            if (!sourceFileInfo.Exists)
            {
                throw new FileNotFoundException(sourcePath);
            }

            // Creates the whole destination folder chain; folders that already exist are left as
            // they are.
            _fileSystem.Directory.CreateDirectory(destFileInfo.DirectoryName);

            try
            {
                // The true argument lets the copy overwrite an existing destination file.
                _fileSystem.File.Copy(sourceFileInfo.FullName, destFileInfo.FullName, true);
            }
            catch (Exception e)
            {
                // Any copy failure is logged with both paths and rethrown as an IOException that
                // wraps the original, so callers see one exception type for copy errors.
                _logger.LogError(e, "Error copying {SourcePath} to {DestPath}", sourcePath, destPath);
                throw new IOException($"Error copying {sourcePath} to {destPath}", e);
            }
        }

        private void SafeCopy(Stream source, string destPath)
        {
            var destFileInfo = _fileSystem.FileInfo.New(destPath);
            _fileSystem.Directory.CreateDirectory(destFileInfo.DirectoryName);

            // File.Create truncates an existing file, so a shorter stream leaves no stale bytes
            // behind.
            using (var fs = _fileSystem.File.Create(destFileInfo.FullName))
            {
                source.CopyTo(fs);
            }
        }
    }
}
