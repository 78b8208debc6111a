/*
 * Registers a data storage backend and a stream hasher in the execution context's container at
 * startup. The provider name comes from the "provider" property, then from the configured default
 * provider, then "fileSystem"; only "S3" and "fileSystem" are accepted. The hasher gets MD5 unless
 * the properties supply an S3HashingAlgorithm value.
 */
using Autodesk.Dorvanex;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;
using System;
using System.Collections.Generic;
using Autodesk.RevitServer.Storage.Configuration;
using Unity.Injection;
namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// The Revit Server storage application.
    /// </summary>
    public class RevitServerStorageApplication : IApplication
    {
        /// <summary>
        /// Initializes the Storage library.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <param name="properties">The properties.</param>
        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            object providerValue;
            properties.TryGetValue("provider", out providerValue);
            // A value that is not a string, such as a number, becomes null here and is treated as
            // absent rather than rejected.
            string provider = (providerValue as string);


            if (provider == null)
            {
                DefaultProviderElement defaultProvider = StorageConfiguration.Section.DefaultProvider;
                // The "fileSystem" fallback applies only when configuration has no default
                // provider element.
                provider = (defaultProvider != null) ? defaultProvider.Provider : "fileSystem";
            }

            // String equality is ordinal and case-sensitive, so "s3" reaches the exception below.
            if (provider == "S3")
            {
                context.Container.TryRegisterType<IDataStorage, S3DataStorage>(new InjectionMember[0]);
            }
            else if (provider == "fileSystem")
            {
                context.Container.TryRegisterType<IDataStorage, FileSystemDataStorage>(new InjectionMember[0]);
            }
            else
            {
                throw new ArgumentException("Only S3 and fileSystem providers are supported");
            }

            object hashingAlgorithmValue;
            properties.TryGetValue("S3HashingAlgorithm", out hashingAlgorithmValue);
            // A key present with a null value is treated like a missing key, giving MD5.
            if (hashingAlgorithmValue == null)
            {
                context.Container.TryRegisterType<IStreamHasher, StreamHasher>(
                    new InjectionMember[]
                        { new InjectionConstructor(S3HashingAlgorithm.MD5) });
            }
            else
            {
                // Only a boxed enum passes; an int or the string "MD5" is rejected.
                if (hashingAlgorithmValue is S3HashingAlgorithm)
                {
                    S3HashingAlgorithm hashAlgorithm = (S3HashingAlgorithm)hashingAlgorithmValue;
                    context.Container.TryRegisterType<IStreamHasher, StreamHasher>(
                        new InjectionMember[]
                            { new InjectionConstructor(hashAlgorithm) });
                }
                else
                {
                    throw new ArgumentException("S3HashingAlgorithm entry must be of type S3HashingAlgorithm");
                }
            }
        }
    }
}
