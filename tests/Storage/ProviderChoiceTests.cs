/*
 * Checks the three ways a storage provider gets chosen: the static ProviderFactory registry, the
 * AddRevitServerStorage extensions on an IServiceCollection, and registering
 * RevitServerStorageApplication with ApplicationServices. Each way maps a provider name, or the
 * lack of one, to FileSystemDataStorage or S3DataStorage, and the tests assert which type comes
 * back. ProviderFactory and ApplicationServices hold process-wide state, so names registered and
 * applications added here stay for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Autodesk.Dorvanex;
using Autodesk.RevitServer.Storage;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Unity;
using Xunit;

namespace Tests.Storage
{
    public class ProviderChoiceTests
    {
        [Fact]
        public void ProviderFactoryCreatesConfiguredAndRegisteredProviders()
        {
            // Configure without arguments loads the default provider list, under which fileSystem
            // is the default provider.
            ProviderFactory.Configure();
            Assert.IsType<FileSystemDataStorage>(ProviderFactory.CreateProvider("fileSystem"));
            Assert.IsType<S3DataStorage>(ProviderFactory.CreateProvider("S3"));
            Assert.Equal("fileSystem", ProviderFactory.CreateDefaultProvider().Name);

            // Configuring again from the storage assembly's own .config file beside its DLL must
            // keep fileSystem and S3, and RegisterProvider then adds local to the same registry.
            ProviderFactory.Configure(Path.Combine(Path.GetDirectoryName(typeof(ProviderFactory).Assembly.Location), "Autodesk.RevitServer.Storage.dll.config"));
            ProviderFactory.RegisterProvider("local", typeof(FileSystemDataStorage));
            Assert.IsType<FileSystemDataStorage>(ProviderFactory.CreateProvider("local"));
            Assert.Subset(new HashSet<string> { "fileSystem", "S3", "local" }, new HashSet<string>(ProviderFactory.RegisteredProviders()));
            // A type that is not a storage provider is refused when registered.
            Assert.Throws<ArgumentException>(() => ProviderFactory.RegisterProvider("bad", typeof(string)));
        }

        /// <summary>
        /// Builds a fresh container from one set of registrations and resolves the IDataStorage it
        /// ends up with.
        /// </summary>
        private static IDataStorage AddStorage(Func<IServiceCollection, IServiceCollection> add) =>
            add(new ServiceCollection()).BuildServiceProvider().GetService<IDataStorage>();

        [Fact]
        public void ServiceCollectionRegistersTheChosenProviderOnce()
        {
            var logger = new ListLogger();
            // With no name the extension picks S3; with a settings dictionary it reads the
            // provider key, and an empty dictionary falls back to fileSystem.
            Assert.IsType<S3DataStorage>(AddStorage(s => s.AddRevitServerStorage(logger)));
            Assert.IsType<FileSystemDataStorage>(AddStorage(s => s.AddRevitServerStorage(logger, "fileSystem", S3HashingAlgorithm.MD5)));
            Assert.IsType<S3DataStorage>(AddStorage(s => s.AddRevitServerStorage(logger, new Dictionary<string, object> { { "provider", "S3" } }, S3HashingAlgorithm.MD5)));
            Assert.IsType<FileSystemDataStorage>(AddStorage(s => s.AddRevitServerStorage(logger, new Dictionary<string, object>(), S3HashingAlgorithm.MD5)));
            // When the extension is called twice, the first registration stays and the second does
            // not replace it.
            Assert.IsType<FileSystemDataStorage>(AddStorage(s => s.AddRevitServerStorage(logger, "fileSystem", S3HashingAlgorithm.MD5)
                .AddRevitServerStorage(logger, "S3", S3HashingAlgorithm.MD5)));
        }

        [Fact]
        public void StorageApplicationRegistersItsProviderUnlessOneIsThere()
        {
            var container = ApplicationServices.Context.Container;
            // The providers' dependencies, a logger and a file system, go into the shared
            // container before any application registers.
            container.RegisterInstance<ILogger>(new ListLogger());
            container.RegisterType<IFileSystem, FileSystem>();

            // Provider names are case-sensitive, so s3 is rejected; an S3HashingAlgorithm setting
            // paired with fileSystem is rejected too.
            Assert.Throws<ArgumentException>(() => ApplicationServices.Instance.RegisterApplication<RevitServerStorageApplication>(new Dictionary<string, object> { { "provider", "s3" } }));
            Assert.Throws<ArgumentException>(() => ApplicationServices.Instance.RegisterApplication<RevitServerStorageApplication>(
                new Dictionary<string, object> { { "provider", "fileSystem" }, { "S3HashingAlgorithm", "MD5" } }));
            ApplicationServices.Instance.RegisterApplication<RevitServerStorageApplication>(new Dictionary<string, object> { { "provider", "fileSystem" } });
            // A second registration naming S3 leaves the fileSystem provider in place, which the
            // next assertion checks.
            ApplicationServices.Instance.RegisterApplication<RevitServerStorageApplication>(new Dictionary<string, object> { { "provider", "S3" } });

            Assert.IsType<FileSystemDataStorage>(container.Resolve<IDataStorage>());
            Assert.IsType<StreamHasher>(container.Resolve<IStreamHasher>());
            Assert.Contains(container.ResolveAll<IApplication>(), a => a is RevitServerStorageApplication);
        }
    }
}
