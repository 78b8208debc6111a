using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.RevitServer.Storage.Configuration
{
    /// <summary>
    /// Configuration helper for Storage Service.
    /// </summary>
    internal class StorageConfiguration
    {
        /// <summary>
        /// provides access to the configuration section
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1053:StaticHolderTypesShouldNotHaveConstructors",
              Justification = "Provides access to configuration type")]
        private static StorageConfigurationSection _section = null;

        /// <summary>
        /// provides access to the configuration section
        /// </summary>
        public static StorageConfigurationSection Section
        {
            get
            {
                // The section is loaded lazily on first access and cached after that. There is no
                // lock, so concurrent first calls may each load it, and the last assignment wins.
                if (_section == null)
                {
                    // When the revitserver.storage section is missing, an empty section is used
                    // instead, so every child element falls back to its own defaults.
                    _section = ConfigurationManager.GetSection("revitserver.storage") as StorageConfigurationSection ??
new StorageConfigurationSection();
                }

                return _section;
            }
        }
    }
}
