namespace Autodesk.RevitServer.Storage
{
    using System.Collections.Generic;
    using Autodesk.RevitServer.Storage.Configuration;
    using Autodesk.RevitServer.Storage.FileSystem;
    using Autodesk.RevitServer.Storage.Logging;
    using Autodesk.RevitServer.Storage.S3;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.DependencyInjection.Extensions;
    using Microsoft.Extensions.Logging;

    using System.IO.Abstractions;
    /// <summary>
    /// The service collection extensions for Storage library.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The add storage library to the service collection.
        /// The type of the implementation depends on the property value.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="logger">A <see cref="ILogger"/> class instance.</param>
        /// <returns>The service collection instance.</returns>
        public static IServiceCollection AddRevitServerStorage(this IServiceCollection services, ILogger logger)
        {
            // Defaults to the cloud store with SHA256 hashing; an explicit provider is needed to
            // get the local disk back end.
            return AddRevitServerStorage(services, logger, "S3", S3HashingAlgorithm.SHA256);
        }

        /// <summary>
        /// The add storage library to the service collection.
        /// The type of the implementation depends on the property value.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="logger">A <see cref="ILogger"/> class instance.</param>
        /// <param name="provider">Possible values "S3" or "fileSystem".</param>
        /// <param name="hashingAlgorithm">The algorithm used for hashing files.</param>
        /// <returns>The service collection instance.</returns>
        public static IServiceCollection AddRevitServerStorage(
                                            this IServiceCollection services,
                                            ILogger logger,
                                            string provider,
                                            S3HashingAlgorithm hashingAlgorithm)
        {
            // The given logger is registered as the ILogger singleton so storage classes built by
            // the container can take it as a dependency.
            services.AddSingleton(typeof(ILogger), logger);
            return AddRevitServerStorage(services, provider, hashingAlgorithm);
        }

        /// <summary>
        /// The add storage library to the service collection.
        /// The type of the implementation depends on the property value.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="logger">A <see cref="ILogger"/> class instance.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="hashingAlgorithm">The algorithm used for hashing files.</param>
        /// <returns>The service collection instance.</returns>
        public static IServiceCollection AddRevitServerStorage(
                                            this IServiceCollection services,
                                            ILogger logger,
                                            IDictionary<string, object> properties,
                                            S3HashingAlgorithm hashingAlgorithm)
        {
            // With no properties the call falls back to the S3 and SHA256 defaults, not to the
            // configured default provider.
            if (properties == null)
            {
                return AddRevitServerStorage(services, logger);
            }

            properties.TryGetValue("provider", out var propValue);
            // A provider value that is missing or not a string falls back to the configured
            // default provider; if that is also absent the provider is null and the switch below
            // picks the file system.
            var provider = propValue as string ?? StorageConfiguration.Section.DefaultProvider?.Provider;
            return AddRevitServerStorage(services, logger, provider, hashingAlgorithm);
        }

        /// <summary>
        /// The add storage library to the service collection.
        /// The type of the implementation depends on the property value.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="provider">Possible values "S3" or "fileSystem".</param>
        /// <param name="hashingAlgorithm">The algorithm used for hashing files.</param>
        /// <returns>The service collection instance.</returns>
        public static IServiceCollection AddRevitServerStorage(this IServiceCollection services, string provider, S3HashingAlgorithm hashingAlgorithm)
        {
            // TryAdd keeps any hasher or file system already registered, so a caller can register
            // its own first and later calls with a different algorithm have no effect.
            services.TryAddSingleton<IStreamHasher>(sp => new StreamHasher(hashingAlgorithm));
            services.TryAddSingleton<IFileSystem, System.IO.Abstractions.FileSystem>();

            // Matching is case-sensitive: "s3" or any unknown or null value lands in the default
            // branch and registers the file system storage.
            switch (provider)
            {
                case "S3":
                    // These two helpers are registered only for S3 because only the S3 storage
                    // uses them.
                    services.TryAddSingleton<IS3ClientFactory, S3ClientFactory>();
                    services.TryAddSingleton<IRevitStorageClientEventBuilder, RevitStorageClientEventBuilder>();
                    // Because IDataStorage uses TryAdd, the first call decides the back end; a
                    // second call with another provider changes nothing.
                    services.TryAddSingleton<IDataStorage, S3DataStorage>();
                    break;
                case "fileSystem":
                default:
                    services.TryAddSingleton<IDataStorage, FileSystemDataStorage>();
                    break;
            }

            return services;
        }
    }
}
