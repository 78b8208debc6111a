/*
 * Creates IDataStorage implementations by name from one process-wide Unity container. The static
 * constructor picks the default provider name from storage configuration, falling back to
 * "fileSystem", and registers the built-in "fileSystem" and "S3" names. The Configure overloads
 * then add registrations from a Unity configuration section, and RegisterProvider adds more at
 * runtime. CreateProvider and CreateDefaultProvider resolve against whatever the container holds
 * at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Unity;
using Microsoft.Practices.Unity.Configuration;
using Autodesk.RevitServer.Storage.Configuration;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;

namespace Autodesk.RevitServer.Storage
{
    public static class ProviderFactory
    {
        private const string UnityConfigSection = "unity-skyscraper-storage";

        private static readonly UnityContainer _container = new UnityContainer();

        public static string DefaultProvider
        {
            get; 
            set;
        }

        static ProviderFactory()
        {
            // When the configuration has no default-provider element, DefaultProvider stays null
            // and the check below supplies the fallback.
            if (StorageConfiguration.Section.DefaultProvider != null)
            {
                DefaultProvider = StorageConfiguration.Section.DefaultProvider.Provider;
            }

            // This also covers an element that is present but names an empty or whitespace
            // provider.
            if (String.IsNullOrWhiteSpace(DefaultProvider))
            {
                DefaultProvider = "fileSystem";
            }

            _container.RegisterType<IDataStorage, FileSystemDataStorage>("fileSystem");
            _container.RegisterType<IDataStorage, S3DataStorage>("S3");
        }

        public static void Configure()
        {
            var section = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigSection);
            if (section != null)
            {
                _container.LoadConfiguration(section);
            }
            else
            {
                // This overload requires the section in the application's own configuration,
                // whereas the file-based overload does nothing when the section is missing.
                throw new InvalidOperationException("Unable to load '" + UnityConfigSection + "' section.");
            }
        }

        public static void Configure(string configFileName)
        {
            // Mapping the name as the exe configuration file lets any file that contains the Unity
            // section be read, not just the application's own.
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFileName };

            var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            var section = (UnityConfigurationSection)configuration.GetSection(UnityConfigSection);

            if (section != null)
            {
                _container.LoadConfiguration(section);
            }
        }

        public static IDataStorage CreateDefaultProvider()
        {
            // DefaultProvider is read on each call, so setting the property later changes which
            // provider is returned.
            return CreateProvider(DefaultProvider);
        }

        public static IDataStorage CreateProvider(string providerName)
        {
            return _container.Resolve<IDataStorage>(providerName);
        }

        public static IEnumerable<string> RegisteredProviders()
        {
            // The query is lazy, so it reflects the registrations present when it is enumerated,
            // including any loaded by Configure.
            return _container.Registrations
                .Where(reg => reg.RegisteredType == typeof(IDataStorage))
                .Select(reg => reg.Name);
        }

        public static void RegisterProvider(string providerName, Type dataStorageProviderType)
        {
            Guard.IsNullOrWhiteSpace(providerName, "providerName");
            Guard.IsType(typeof(IDataStorage), dataStorageProviderType);

            _container.RegisterType(typeof(IDataStorage), dataStorageProviderType, providerName);
        }
    }
}
